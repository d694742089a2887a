/*
 * A plain data holder of eighteen string properties with a parameterless constructor, so an
 * instance can be created empty and filled one property at a time.
 */
namespace com.weldavan.client
{
    public class ClientInfo
    {
        public ClientInfo()
        {
        }

        /// <summary>
        /// Each property is null until assigned; nothing here checks or relates the values.
        /// </summary>
        public string p1 { get; set; }
        public string p2 { get; set; }
        public string p3 { get; set; }
        public string p4 { get; set; }
        public string p5 { get; set; }
        public string p6 { get; set; }
        public string p7 { get; set; }
        public string p8 { get; set; }
        public string p9 { get; set; }
        public string p10 { get; set; }
        public string p11 { get; set; }
        public string p12 { get; set; }
        public string p13 { get; set; }
        public string p14 { get; set; }
        public string p15 { get; set; }
        public string p16 { get; set; }
        public string p17 { get; set; }
        public string p18 { get; set; }
    }
}
