/*
 * Decides whether an XML document carries exactly one XML digital signature that verifies against
 * one of the embedded RSA public keys, and reports the outcome as a TrustStatus value. Callers
 * pass either a loaded XmlDocument or a file path. The path overload loads the file first and
 * gives missing names, missing files, parse failures and exceptions their own statuses. Both
 * overloads end in VerifyXmlDocument, which takes the key list from a static cache that is built
 * lazily and shared by every call.
 */
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Xml;

namespace Norvomex.Updater.Helper
{
    public static class XMLFileValidator
    {
        /// <summary>
        /// GetPublicKeys fills this once on first use, and it is kept for the life of the process.
        /// An entry is null when its key string could not be parsed.
        /// </summary>
        private static List<RSACryptoServiceProvider> _publicKeys;

        public enum TrustStatus
        {
            FileTrusted,
            FileNotTrusted,
            FileNotSigned,
            FileNotFound,
            FileSignedMultipleTimes,
            InvalidXmlFile,
            InvalidPublicKey,
            ExceptionThrown,
            FileNameNullOrEmpty,
            NotSignedWithTrustedCertificate,
        }

        public static TrustStatus GetTrustStatus(XmlDocument xmlDoc)
        {
            // The initial value is always replaced: a null document gives InvalidXmlFile, and any
            // other document takes whatever VerifyXmlDocument returns.
            TrustStatus status = TrustStatus.NotSignedWithTrustedCertificate;

            if (xmlDoc != null)
            {
                status = VerifyXmlDocument(xmlDoc);
            }
            else
            {
                status = TrustStatus.InvalidXmlFile;
            }

            return status;
        }

        public static TrustStatus GetTrustStatus(string filename)
        {
            TrustStatus status = TrustStatus.NotSignedWithTrustedCertificate;

            try
            {
                // The checks run in this order: a null or empty name gives FileNameNullOrEmpty,
                // and a path that does not exist gives FileNotFound. A load failure gives
                // InvalidXmlFile, and any other exception in this block gives ExceptionThrown.
                if (!string.IsNullOrEmpty(filename) && File.Exists(filename))
                {
                    XmlDocument xmlDoc = new XmlDocument();
                    // Whitespace is kept exactly as in the file, because the signed digest covers
                    // it and normalising it would make a valid signature fail.
                    xmlDoc.PreserveWhitespace = true;
                    // With no resolver set, external DTDs or entities that the file references are
                    // not fetched while it loads.
                    xmlDoc.XmlResolver = null;
                    try
                    {
                        xmlDoc.Load(filename);
                    }
                    catch
                    {
                        status = TrustStatus.InvalidXmlFile;
                        xmlDoc = null;
                    }

                    if (xmlDoc != null)
                    {
                        status = VerifyXmlDocument(xmlDoc);
                    }
                }
                else if (string.IsNullOrEmpty(filename))
                {
                    status = TrustStatus.FileNameNullOrEmpty;
                }
                else
                {
                    status = TrustStatus.FileNotFound;
                }
            }
            catch {
                status = TrustStatus.ExceptionThrown;
            }

            return status;
        }

        /// <summary>
        /// Returns null for a null or empty string. It also returns null when FromXmlString rejects
        /// the text, after disposing the half-built provider.
        /// </summary>
        private static RSACryptoServiceProvider CreateRSAKeyFromString(string keyString)
        {
            RSACryptoServiceProvider RSAKey = null;

            try
            {
                if (!string.IsNullOrEmpty(keyString))
                {
                    RSAKey = new RSACryptoServiceProvider();
                    RSAKey.FromXmlString(keyString);
                }
            }
            catch
            {
                if (RSAKey != null)
                {
                    RSAKey.Dispose();
                    RSAKey = null;
                }
            }

            return RSAKey;
        }

        private static TrustStatus VerifyXmlDocument(XmlDocument xmlDoc)
        {
            TrustStatus status = TrustStatus.FileNotTrusted;

            List<RSACryptoServiceProvider> publicKeys = GetPublicKeys();

            SignedXml signedXml = new SignedXml(xmlDoc);

            // GetElementsByTagName matches every element named Signature anywhere in the tree. A
            // second signature at any depth therefore gives FileSignedMultipleTimes, and none at
            // all gives FileNotSigned.
            XmlNodeList nodeList = xmlDoc.GetElementsByTagName("Signature");
            int signatureCount = nodeList.Count;


            switch (signatureCount)
            {
                case 0:
                    status = TrustStatus.FileNotSigned;
                    break;
                case 1:
                    {
                        signedXml.LoadXml((XmlElement)nodeList[0]);

                        // Keys are tried in list order, and the loop stops at the first one that
                        // verifies. Otherwise status keeps the last failure written. For example,
                        // a null first key followed by a second key that returns false leaves
                        // InvalidPublicKey, since a false check changes nothing.
                        foreach (RSACryptoServiceProvider publicKey in publicKeys)
                        {
                            if (publicKey == null)
                            {
                                status = TrustStatus.InvalidPublicKey;
                            }
                            else
                            {
                                try
                                {
                                    if (signedXml.CheckSignature(publicKey))
                                    {
                                        status = TrustStatus.FileTrusted;
                                    }
                                }
                                catch
                                {
                                    status = TrustStatus.ExceptionThrown;
                                }
                            }

                            if (status == TrustStatus.FileTrusted)
                            {
                                break;
                            }
                        }

                        break;
                    }
                default:
                    {
                        status = TrustStatus.FileSignedMultipleTimes;
                        break;
                    }
            }

            return status;
        }

        private static List<RSACryptoServiceProvider> GetPublicKeys()
        {
            // The list is built on the first call only, and later calls get the same instances, so
            // the two keys are parsed just once.
            if (_publicKeys == null)
            {
                _publicKeys = new List<RSACryptoServiceProvider>();
                _publicKeys.Add(CreateRSAKeyFromString(@"<RSAKeyValue><Modulus>hgRPNVXDGScym4xWxONZI2KlIvuMunh8trjCKInvlWpKYBKjD8EFRuAPp1X6ON17Ii4lwirjjWPUmZI3gKpMEv/XCf5HhUyj8pcjMRpSIsLbJAoSQsIUBge1cXSCuQYzBM7yz/6C/pOqMHGf2hcjmMjLhWxTyRkwZyOjl8DT6HFdN/bNwIL8qibXZcPEi5IxuIBsG3NFemQoUFmpjvSxY2RMlGc5BgNWWnTN5eW3OK9yNbRMUrNHvuZlEG/ZrTcLNS6fJGRMFXrp4DBBvNeabzsuvVbSigxpfGwR+pMleEpLGUH2XoNDE7VS3gxRA1sB3Fdji61uSgIT1W19CsCmbw==</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>"));
                _publicKeys.Add(CreateRSAKeyFromString(@"<RSAKeyValue><Modulus>l6GTiNdlXSkrMxtWHS7XQtzuX6i4vLN0ivKJdv8oL6lN3RcHIRiF3tpqZP1l/+i9NNaH4dz1KOkyUj/bZRaAoT/p74xQAsCaStzFRD1WzZwPSCNNXkMFHiqydyNmrDHyR2gAzPdrICqtAILA9E99KQnLQ6up/QuHWD+ZZ4YgM35SZp3V7UBeOx8T7HWZZIiTb+d4ZL3Ac6caA9j77HI4ejwQU/SFRELsQvWfVyjea/z8qABSIV/Ud0PmC0p9PpyuN2Nk/PuYRwYX4o5FdRhxYsrzBOLobFf5/AHAJlRTI+RnNTdoA4ERqJzER+UE/vHKp1Z2a73UtpuML9yEcaWnhw==</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>"));
            }

            return _publicKeys;
        }
    }
}
