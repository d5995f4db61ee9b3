using NLog;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace EWSReplicator
{
    public static class CertificateCallback
    {

        static CertificateCallback()
        {
            m_Log = LogManager.GetCurrentClassLogger();

            ServicePointManager.ServerCertificateValidationCallback = CertificateValidationCallBack;
        }

        public static void Initialize()
        {
            
        }

        static NLog.Logger m_Log;

        internal static bool CertificateValidationCallBack(
          object sender,
          X509Certificate certificate,
          X509Chain chain,
          SslPolicyErrors sslPolicyErrors)
        {

            // If the certificate is a valid, signed certificate, return true.
            if (sslPolicyErrors == System.Net.Security.SslPolicyErrors.None)
            {
                m_Log.Debug("No error.");
                return true;
            }

            // If there are errors in the certificate chain, look at each error to determine the cause.
            if ((sslPolicyErrors & System.Net.Security.SslPolicyErrors.RemoteCertificateNameMismatch) != 0)
            {
                m_Log.Debug("RemoteCertificateNameMismatch.");
            }

            if ((sslPolicyErrors & System.Net.Security.SslPolicyErrors.RemoteCertificateNotAvailable) != 0)
            {
                m_Log.Debug("RemoteCertificateNotAvailable.");
            }

            if ((sslPolicyErrors & System.Net.Security.SslPolicyErrors.RemoteCertificateChainErrors) != 0)
            {
                m_Log.Debug("RemoteCertificateChainErrors.");

                if (chain != null && chain.ChainStatus != null)
                {
                    foreach (X509ChainStatus status in chain.ChainStatus)
                    {
                        if (certificate != null && (certificate.Subject == certificate.Issuer) && (status.Status == X509ChainStatusFlags.UntrustedRoot))
                        {
                            //
                            // Self-signed certificates with an untrusted root are not trusted; they
                            // are refused after the loop.
                            //
                            m_Log.Debug("Self-signed certificates with an untrusted root.");
                            continue;
                        }
                        else
                        {
                            if (status.Status != X509ChainStatusFlags.NoError)
                            {
                                // If there are any other errors in the certificate chain, the certificate is invalid,
                                // so the method returns false.
                                string msg = string.Format("The certificate is invalid ({0})!", status.Status);
                                m_Log.Debug(msg);
                                return false;
                            }
                        }
                    }
                }

                //
                // When processing reaches this line, the only errors in the certificate chain are 
                // untrusted root errors for self-signed certificates. Anyone can make such a
                // certificate for any server name, so it is refused like every other chain error.
                //
                if ((sslPolicyErrors & (System.Net.Security.SslPolicyErrors.RemoteCertificateNameMismatch | System.Net.Security.SslPolicyErrors.RemoteCertificateNotAvailable)) != 0)
                {
                    m_Log.Debug("The certificate is invalid (name mismatch or certificate not available)!");
                    return false;
                }

                m_Log.Debug("Untrusted root errors for self-signed certificates. These certificates are refused.");
                return false;
            }
            else
            {
                // In all other cases, return false.
                m_Log.Debug("Untrusted root errors for self-signed certificates.");
                return false;
            }
        }
    }
}
