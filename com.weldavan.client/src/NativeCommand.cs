/*
 * Turns a URL-like string "name?key=value&..." into a NativeCommand. The text before the first '?'
 * must match a CommandType member, the rest is split and URL-decoded into Params, and the
 * nativeCallBack parameter is moved out of Params into CallBack. Unrecognised names are logged as
 * errors and yield null. SupportCommand applies the same name test without building anything.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Web;
using Xamarin.Essentials;
using Xamarin.Forms;
using NLog;

namespace com.weldavan.client
{
    public class NativeCommand
    {
        private static readonly ILogger logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Member names are the accepted command strings, matched case-sensitively by
        /// Enum.TryParse, so renaming a member changes what callers must send. TryParse also
        /// accepts numeric text; for example, "3" parses to pageRedirect.
        /// </summary>
        public enum CommandType
        {
            setGesturePassword,
            quryGesturePassword,
            clientVerify,
            pageRedirect,
            checkGesturePassword,
            clearGesturePassword,
            agreePrivacyAgreement,
            dataRequest,
            saveData,
            readData,
            saveSessionData,
            readSessionData,
            log,
            logEnable,
            supportCommand,
            resetEnvironment,
            isProduct,
            scanIdCard,
            readFileContent,
            readImageThumbnail,
            filePicker,
            mediaPicker,
            share,
            dropdownSelect,
            logfileList,
            tel,
            openUrl,
            enableScreenCapture,
            disableScreenCapture,
        }

        public CommandType Command { get; set; }
        /// <summary>
        /// Stays "" when the query has no nativeCallBack parameter.
        /// </summary>
        public String CallBack { get; set; }
        public Dictionary<String, String> Params { get; set; }

        /// <summary>
        /// Params must be non-null. defaultValue is used only when the key is absent; a key stored
        /// with "" returns "".
        /// </summary>
        public String GetStringParamValue(String paramKey, String defaultValue)
        {
            String value;
            if (Params.TryGetValue(paramKey, out value))
            {
                return value;
            }
            return defaultValue;
        }

        /// <summary>
        /// Splits a query string on '&amp;' and then on the first '=' only, so values may
        /// themselves contain '='. A pair whose value is empty, as in "a=", and a bare "a" are
        /// stored with an empty value; a pair with no name, as in "=v", is skipped. Later
        /// duplicates replace earlier ones.
        /// </summary>
        public static Dictionary<String, String> parseUrlData(String value, bool valueNeedDecode)
        {
            Dictionary<String, String> datas = new Dictionary<string, string>();
            // RemoveEmptyEntries drops the empty pieces produced by "&&" or a trailing '&'.
            String[] pairs = value.Split(new String[] { "&" }, StringSplitOptions.RemoveEmptyEntries);
            foreach (String par in pairs)
            {
                var nameValues = par.Split(new String[] { "=" }, 2, StringSplitOptions.RemoveEmptyEntries);
                if (nameValues.Length >= 2)
                {
                    if (!String.IsNullOrEmpty(nameValues[0]) && !String.IsNullOrEmpty(nameValues[1]))
                    {
                        if (datas.ContainsKey(nameValues[0]))
                        {
                            datas.Remove(nameValues[0]);
                        }
                        // Only values are decoded, as UTF-8; names are used as written.
                        // HttpUtility.UrlDecode also turns '+' into a space.
                        if (valueNeedDecode)
                        {
                            datas.Add(nameValues[0], HttpUtility.UrlDecode(nameValues[1], Encoding.UTF8));
                        }
                        else
                        {
                            datas.Add(nameValues[0], nameValues[1]);
                        }
                    }
                }
                else if (nameValues.Length >= 1 && !par.StartsWith("="))
                {
                    //没有'='，参数值为空
                    datas[nameValues[0]] = "";
                }

            }

            return datas;
        }

        /// <summary>
        /// Example: "share?title=a%20b&amp;nativeCallBack=cb" gives Command share, Params {title:
        /// "a b"} and CallBack "cb". Only the first '?' splits, so any later one stays inside the
        /// query. Returns null for null or empty input.
        /// </summary>
        public static NativeCommand parseCommand(String url)
        {
            if (String.IsNullOrEmpty(url))
            {
                return null;
            }
            int index = url.IndexOf("?", StringComparison.Ordinal);
            Dictionary<String, String> datas = new Dictionary<string, string>();
            String commandName = url;
            if (index >= 0)
            {
                //有参数
                commandName = url.Substring(0, index);
                // Skips the '?' itself; "share?" leaves an empty query and therefore an empty
                // Params.
                url = url.Substring(commandName.Length + 1);
                datas = parseUrlData(url, true);
            }

            String callback = "";
            // Removed so the command's Params hold only its own arguments, not the callback name.
            if (datas.ContainsKey("nativeCallBack"))
            {
                callback = datas["nativeCallBack"];
                datas.Remove("nativeCallBack");
            }

            CommandType command;
            if (Enum.TryParse(commandName, out command))
            {
                NativeCommand nativeCommand = new NativeCommand();
                nativeCommand.Command = command;
                nativeCommand.Params = datas;
                nativeCommand.CallBack = callback;
                return nativeCommand;
            }
            else
            {
                logger.Error("unknown native command: " + commandName);
            }

            return null;
        }

        /// <summary>
        /// Same name test as parseCommand, but without logging.
        /// </summary>
        public static bool SupportCommand(string funcName)
        {
            CommandType command;
            if (Enum.TryParse(funcName, out command))
            {
                return true;
            }
            return false;
        }
    }
}
