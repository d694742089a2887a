// Device build of Xamarin.Essentials for the stand-in Android phone: the package's netstandard
// assembly is a reference build that throws off-device, and each platform supplies its own build
// of this assembly. Platform is this phone's screen and keyboard: what the phone shows is printed,
// and what it asks the user is answered by the next line typed (the host hands lines to Answer).
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Platform
    {
        private static readonly object sync = new object();
        private static readonly Queue<KeyValuePair<string, TaskCompletionSource<string>>> questions =
            new Queue<KeyValuePair<string, TaskCompletionSource<string>>>();

        /// <summary>
        /// Prints one thing the phone shows.
        /// </summary>
        public static void Show(string text)
        {
            lock (sync)
            {
                Console.Out.WriteLine(text);
                Console.Out.Flush();
            }
        }

        /// <summary>
        /// Shows a question and waits for the user's answer (null when input has ended).
        /// </summary>
        public static Task<string> AskAsync(string question)
        {
            var answer = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
            lock (sync)
            {
                questions.Enqueue(new KeyValuePair<string, TaskCompletionSource<string>>(question, answer));
            }
            Show("[ask] " + question);
            return answer.Task;
        }

        /// <summary>
        /// The oldest question still waiting for an answer, or null.
        /// </summary>
        public static string PendingQuestion
        {
            get
            {
                lock (sync)
                {
                    return questions.Count > 0 ? questions.Peek().Key : null;
                }
            }
        }

        /// <summary>
        /// Answers the oldest waiting question with a typed line; false when none is waiting.
        /// </summary>
        public static bool Answer(string line)
        {
            TaskCompletionSource<string> answer;
            lock (sync)
            {
                if (questions.Count == 0)
                {
                    return false;
                }
                answer = questions.Dequeue().Value;
            }
            answer.TrySetResult(line);
            return true;
        }
    }
}
