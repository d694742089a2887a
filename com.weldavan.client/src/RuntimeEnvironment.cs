using System;
using System.Collections.Generic;

namespace com.weldavan.client
{
    public class RuntimeEnvironment
    {
        public static readonly bool PRODUCT = true;

        public String Name { get; private set; }

        public String EnvPageUrlPrefix { get; private set; }

        /// <summary>
        /// Lists the selectable names; it holds one entry, which is one of the names GetInstance
        /// recognises.
        /// </summary>
        public static readonly List<String> RuntimeEnvironmentNames = new List<string>() {
            "建信生产",
        };

        public List<NameValue> ServerUrlPrefix { get; private set; }

        public String ImsServerUrl { get; private set; }

        public int ImsPort { get; private set; }

        /// <summary>
        /// Unlike the other properties, these setters are public, which lets GetInstance fill in
        /// the key strings after construction.
        /// </summary>
        public String SslCertContent { get; set; }
        public String AndroidSignKeyValue { get; set; }
        public String IosSignKeyValue { get; set; }
        public String AndroidEncKeyValue { get; set; }
        public String IosEncKeyValue { get; set; }


        public RuntimeEnvironment(String name, String PageUrlPrefix,
            List<NameValue> ServerUrlPrefix,
            String ImsServerUrl, int ImsPort, String SslCertContent)
        {
            this.Name = name;
            this.EnvPageUrlPrefix = PageUrlPrefix;
            this.ServerUrlPrefix = ServerUrlPrefix;
            this.ImsServerUrl = ImsServerUrl;
            this.ImsPort = ImsPort;
            this.SslCertContent = SslCertContent;
        }

        /// <summary>
        /// Names are compared with String.Equals, which is ordinal and case-sensitive, so a near
        /// match falls through to the defaults. Each call returns a new instance.
        /// </summary>
        public static RuntimeEnvironment GetInstance(String Name)
        {
            String envName = Name;
            String indexSite = "";
            List<NameValue> envUrlPrefix = new List<NameValue>();
            // These defaults apply to unrecognised names. The third branch does not assign
            // sslCert, so it keeps this certificate text.
            String guomiServerUrl = "203.0.113.10";
            int guomiPort = 1443;
            String sslCert = "MIIB4TCCAYWgAwIBAgIGANAZOOqDMAwGCCqBHM9VAYN1BQAwQzELMAkGA1UEBhMCY24xEDAOBgNVBAoMB2luZm9zZWMxDzANBgNVBAsMBnN5c3RlbTERMA8GA1UEAwwIY2E2Ml9zbTIwHhcNMTcwNTE3MDUzMzA1WhcNMjcwNTE3MDUzMzA1WjBDMQswCQYDVQQGEwJjbjEQMA4GA1UECgwHaW5mb3NlYzEPMA0GA1UECwwGc3lzdGVtMREwDwYDVQQDDAhjYTYyX3NtMjBZMBMGByqGSM49AgEGCCqBHM9VAYItA0IABBibXtlFHLT/P6gOHTZ1cGfxJalMnOx4BNR8W1N7mqRug00tuHTqQiv4i+/RJ5KQ8Rau+KaftffBNizQPyxjMoujYzBhMB8GA1UdIwQYMBaAFNB8xx7P/5V38v9ciERtpJNOUA+aMA8GA1UdEwEB/wQFMAMBAf8wDgYDVR0PAQH/BAQDAgEGMB0GA1UdDgQWBBTQfMcez/+Vd/L/XIhEbaSTTlAPmjAMBggqgRzPVQGDdQUAA0gAMEUCIE5O+XFFTPVW5n+rrUIrQGscI2iVcUri0yDXal0zOxDuAiEAnH6kCnowQzhUWCsYGkrhajSYCaurIqhKnKn9DAXMKJU=";
            if ("建信生产".Equals(envName))
            {
                // indexSite repeats the first prefix URL and becomes EnvPageUrlPrefix, the value
                // GlobalData.PageUrlPrefix falls back to.
                indexSite = "https://web.fund-portal.example/gmmob";
                envUrlPrefix.Add(new NameValue(envName + "普通服务器", "https://web.fund-portal.example/gmmob"));
                envUrlPrefix.Add(new NameValue(envName + "国密服务器", "guomi://sm.fund-portal.example:9443/gmmob"));
                guomiServerUrl = "sm.fund-portal.example";
                guomiPort = 9443;
                sslCert = "MIICAzCCAaegAwIBAgIEFy9CWTAMBggqgRzPVQGDdQUAMFgxCzAJBgNVBAYTAkNOMTAwLgYDVQQKDCdDaGluYSBGaW5hbmNpYWwgQ2VydGlmaWNhdGlvbiBBdXRob3JpdHkxFzAVBgNVBAMMDkNGQ0EgQ1MgU00yIENBMB4XDTEyMDgzMTAyMDY1OVoXDTQyMDgyNDAyMDY1OVowWDELMAkGA1UEBhMCQ04xMDAuBgNVBAoMJ0NoaW5hIEZpbmFuY2lhbCBDZXJ0aWZpY2F0aW9uIEF1dGhvcml0eTEXMBUGA1UEAwwOQ0ZDQSBDUyBTTTIgQ0EwWTATBgcqhkjOPQIBBggqgRzPVQGCLQNCAATuRh26wmtyKNMz+Pmneo3aSme+BCjRon8SvAxZBgLSuIxNUewq4kNujeb1I4A0yg7xNcjuOgXglAoQv+Tc+P0Vo10wWzAfBgNVHSMEGDAWgBTkjt3Uo+e2D+4dJ5bNddwlJXJp3TAMBgNVHRMEBTADAQH/MAsGA1UdDwQEAwIBBjAdBgNVHQ4EFgQU5I7d1KPntg/uHSeWzXXcJSVyad0wDAYIKoEcz1UBg3UFAANIADBFAiBhP/rmIvles3RK1FfcmmEeS9RZdu+5lCzxF0nkcof2QAIhAPVRpqOuceEQHsR77FBe/DgVPqF6lOyoZs0TzTDHrN8c";
            }
            else if ("建信灰度生产".Equals(envName))
            {
                // Shares host, port and certificate with the first branch; only the https URL and
                // the path differ.
                indexSite = "https://gray.fund-portal.example/newmob";
                envUrlPrefix.Add(new NameValue(envName + "普通服务器", "https://gray.fund-portal.example/newmob"));
                envUrlPrefix.Add(new NameValue(envName + "国密服务器", "guomi://sm.fund-portal.example:9443/newmob"));
                guomiServerUrl = "sm.fund-portal.example";
                guomiPort = 9443;
                sslCert = "MIICAzCCAaegAwIBAgIEFy9CWTAMBggqgRzPVQGDdQUAMFgxCzAJBgNVBAYTAkNOMTAwLgYDVQQKDCdDaGluYSBGaW5hbmNpYWwgQ2VydGlmaWNhdGlvbiBBdXRob3JpdHkxFzAVBgNVBAMMDkNGQ0EgQ1MgU00yIENBMB4XDTEyMDgzMTAyMDY1OVoXDTQyMDgyNDAyMDY1OVowWDELMAkGA1UEBhMCQ04xMDAuBgNVBAoMJ0NoaW5hIEZpbmFuY2lhbCBDZXJ0aWZpY2F0aW9uIEF1dGhvcml0eTEXMBUGA1UEAwwOQ0ZDQSBDUyBTTTIgQ0EwWTATBgcqhkjOPQIBBggqgRzPVQGCLQNCAATuRh26wmtyKNMz+Pmneo3aSme+BCjRon8SvAxZBgLSuIxNUewq4kNujeb1I4A0yg7xNcjuOgXglAoQv+Tc+P0Vo10wWzAfBgNVHSMEGDAWgBTkjt3Uo+e2D+4dJ5bNddwlJXJp3TAMBgNVHRMEBTADAQH/MAsGA1UdDwQEAwIBBjAdBgNVHQ4EFgQU5I7d1KPntg/uHSeWzXXcJSVyad0wDAYIKoEcz1UBg3UFAANIADBFAiBhP/rmIvles3RK1FfcmmEeS9RZdu+5lCzxF0nkcof2QAIhAPVRpqOuceEQHsR77FBe/DgVPqF6lOyoZs0TzTDHrN8c";
            }
            else if ("建信云生产".Equals(envName))
            {
                // No sslCert assignment here, so the default certificate from the top of the
                // method is kept.
                indexSite = "https://cloud.fund-portal.example/gmmob";
                envUrlPrefix.Add(new NameValue(envName + "普通服务器", "https://cloud.fund-portal.example/gmmob"));
                envUrlPrefix.Add(new NameValue(envName + "国密服务器", "guomi://sm-cloud.fund-portal.example:2443/gmmob"));
                guomiServerUrl = "sm-cloud.fund-portal.example";
                guomiPort = 2443;
            }

            RuntimeEnvironment env = new RuntimeEnvironment(envName,
                indexSite,
                envUrlPrefix,
                guomiServerUrl,
                guomiPort,
                sslCert);

            // Baseline keys, kept for unrecognised names; the checks below replace them for the
            // three known names.
            env.AndroidSignKeyValue = "cd2f5870c1f29401693aeadf70ac7b6c";
            env.IosSignKeyValue = "cd2f5870c1f29401693aeadf70ac7b6c";
            env.AndroidEncKeyValue = "efBMywmY4zwNXHWrJfDb2c6p6hPE+wYS5OFVzgIPI9A=";
            env.IosEncKeyValue = "efBMywmY4zwNXHWrJfDb2c6p6hPE+wYS5OFVzgIPI9A=";


            // The first two names share one set, with separate Android and iOS values.
            if ("建信灰度生产".Equals(envName) || "建信生产".Equals(envName))
            {
                env.AndroidSignKeyValue = "d80ff6fc3b2c3ce58b934f2b8caf01b1";
                env.IosSignKeyValue = "2c8dbea60c7884c8f81f4f8cc33db826";

                env.AndroidEncKeyValue = "knKBU5XK0NQ7owUEB0aF8JG+dTiW8afGAroU8xCOMuA=";
                env.IosEncKeyValue = "vKBbjbxUlnOR6oPSpZvuGZN2VKKoCuS85hkER7OKtNw=";
            }
            // A single value fills all four key strings for this name.
            if ("建信云生产".Equals(envName))
            {
                env.AndroidSignKeyValue = "DACOgw/zfFreGg+W29xZoPa5rcOTjpk6DLi0RnPDlvU=";
                env.IosSignKeyValue = "DACOgw/zfFreGg+W29xZoPa5rcOTjpk6DLi0RnPDlvU=";

                env.AndroidEncKeyValue = "DACOgw/zfFreGg+W29xZoPa5rcOTjpk6DLi0RnPDlvU=";
                env.IosEncKeyValue = "DACOgw/zfFreGg+W29xZoPa5rcOTjpk6DLi0RnPDlvU=";
            }

            return env;
        }

    }
}
