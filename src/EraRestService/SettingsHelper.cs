/*
 * Reads service settings from up to two XML files in the web application's root. The custom file
 * is loaded before the default one, so the custom file takes precedence. Both are loaded lazily on
 * the first lookup and kept for the life of the instance. A general setting comes from the first
 * document where its XPath matches. The accessor list comes from the first document that yields at
 * least one complete accessor. Values marked Encrypted="1" are decrypted with TripleDES, using a
 * key hashed from a passphrase plus the first two characters of the stored text.
 */
using EraModels;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using System.Xml;

namespace EraRestService
{
    public class SettingsHelper
    {
        /// <summary>
        /// Set after the first LoadSettings call whatever its outcome, so the files are read at
        /// most once per instance. A failed load is not retried, and later edits to the files are
        /// not seen.
        /// </summary>
        private bool _settingsLoaded = false;
        /// <summary>
        /// List order is lookup precedence: the custom file first, then the default file.
        /// </summary>
        private List<XmlDocument> _settingDOMS = new List<XmlDocument>();

        /// <summary>
        /// Missing files are skipped. If the custom file fails to parse, the exception stops the
        /// method before the default file is tried. The list can then be empty, and every lookup
        /// returns its default.
        /// </summary>
        private void LoadSettings()
        {
            string installPath = HttpRuntime.AppDomainAppPath;
            string settingsFile = string.Empty;

            try
            {
                settingsFile = Path.Combine(installPath, "EraRestService.customconfig.xml");
                if (File.Exists(settingsFile))
                {
                    XmlDocument xDOM = new XmlDocument();
                    xDOM.Load(settingsFile);
                    _settingDOMS.Add(xDOM);
                }

                settingsFile = Path.Combine(installPath, "EraRestService.config.xml");
                if (File.Exists(settingsFile))
                {
                    XmlDocument xDOM = new XmlDocument();
                    xDOM.Load(settingsFile);
                    _settingDOMS.Add(xDOM);
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex.Message);                
            }

        }

        /// <summary>
        /// The key is appended to "//General/". For example, "Timeout" becomes "//General/Timeout",
        /// which matches a Timeout child of a General element anywhere in the document.
        /// </summary>
        public string GetGeneralSetting(string nodeKey, string defaultValue)
        {
            return GetSetting("//General/", nodeKey, defaultValue);
        }

        private string GetSetting(string nodePath, string nodeKey, string defaultValue)
        {
            // The default is returned when no document matches or on any exception. An element
            // that is present but empty returns "" rather than the default.
            string value = defaultValue;
            XmlNode xNode = null;
            bool foundSetting = false;

            try
            {
                if (!_settingsLoaded)
                {
                    LoadSettings();
                    _settingsLoaded = true;
                }

                foreach (XmlDocument xDOM in _settingDOMS)
                {
                    xNode = xDOM.SelectSingleNode(nodePath + nodeKey);
                    if (xNode != null)
                    {
                        foundSetting = true;
                        // InnerText is taken as is. Unlike accessor values, general settings are
                        // never decrypted.
                        value = xNode.InnerText;
                        break;
                    }
                }
            }
            catch{
                     
            }
            finally
            {
               // Forced entry, so every lookup is logged, without its value: a setting may hold a
               // password or key.
               LogHelper.LogInformation(nodeKey + (foundSetting ? " configured" : " not configured"), true);
            }

            return value;
        }

        /// <summary>
        /// Returns null, not an empty list, when no complete accessor is found or the load fails.
        /// </summary>
        public List<APIAccessor> GetAPIAccessors()
        {
            string value = string.Empty;
            XmlNodeList xNodes;
            XmlNodeList endpointNodes;
            bool foundSetting = false;
            List<APIAccessor> accessors = null;
            XmlNode xNode = null;
            bool moveOn = false;
            string clientID = string.Empty;
            string clientSecret = string.Empty;
            string countryCode = string.Empty;
            string currencyCode = string.Empty;
            string clientApplication = string.Empty;
            int baseLocation = 0;
            List<APIEndPoint> endpoints = null;

            try
            {
                if (!_settingsLoaded)
                {
                    LoadSettings();
                    _settingsLoaded = true;
                }

                foreach (XmlDocument xDOM in _settingDOMS)
                {
                    xNodes = xDOM.SelectNodes("//Accessors/Accessor");
                    if (xNodes != null)
                    {
                        foreach (XmlNode accessorNode in xNodes)
                        {
                            // Every per-accessor value is reset here, so nothing carries over from
                            // the previous Accessor element.
                            moveOn = true;
                            clientID = string.Empty;
                            clientSecret = string.Empty;
                            countryCode = string.Empty;
                            currencyCode = string.Empty;
                            baseLocation = 0;
                            endpoints = new List<APIEndPoint>();

                            clientApplication = string.Empty;

                            xNode = accessorNode.SelectSingleNode("ClientID");
                            // Required children are checked in this order: ClientID, ClientSecret,
                            // ISOCountry, ISOCurrency, BaseLocation. Each step needs its element
                            // to exist and the previous value to be non-empty. The first failure
                            // skips the whole accessor silently.
                            moveOn = xNode != null;
                            if (moveOn)
                            {
                                clientID = GetNodeValue(xNode);

                                xNode = accessorNode.SelectSingleNode("ClientSecret");
                                moveOn = clientID.Length > 0 && xNode != null;
                            }

                            if (moveOn)
                            {
                                clientSecret = GetNodeValue(xNode);

                                xNode = accessorNode.SelectSingleNode("ISOCountry");
                                moveOn = clientSecret.Length > 0 && xNode != null;
                            }

                            if (moveOn)
                            {
                                countryCode = GetNodeValue(xNode);

                                xNode = accessorNode.SelectSingleNode("ISOCurrency");
                                moveOn = countryCode.Length > 0 && xNode != null;
                            }

                            if (moveOn)
                            {
                                currencyCode = GetNodeValue(xNode);

                                xNode = accessorNode.SelectSingleNode("BaseLocation");
                                moveOn = currencyCode.Length > 0 && xNode != null;
                            }

                            if (moveOn)
                            {
                                // BaseLocation only has to exist. A non-numeric value such as
                                // "abc" leaves baseLocation at 0.
                                int.TryParse(GetNodeValue(xNode), out baseLocation);

                                // The path is relative, so each accessor gets only the endpoints
                                // listed under it.
                                endpointNodes = accessorNode.SelectNodes("Endpoints/Endpoint");
                                if (endpointNodes != null)
                                {
                                    foreach (XmlNode endpointNode in endpointNodes)
                                    {
                                        APIEndPoint endpoint = new APIEndPoint();
                                        // A missing Name or Verb attribute throws here, and the
                                        // outer catch then logs it and ends the whole scan.
                                        endpoint.Name = endpointNode.Attributes["Name"].InnerXml.Trim().ToUpper();
                                        endpoint.Verb = endpointNode.Attributes["Verb"].InnerXml.Trim().ToUpper();
                                        endpoints.Add(endpoint);
                                    }
                                }                                
                            }

                            if (moveOn)
                            {
                                // ClientApplication is optional and stays "" when absent.
                                xNode = accessorNode.SelectSingleNode("ClientApplication");
                                if (xNode != null)
                                {
                                    clientApplication = GetNodeValue(xNode);
                                }

                                if (accessors == null)
                                {
                                    accessors = new List<APIAccessor>();
                                }
                                APIAccessor accessor = new APIAccessor();
                                accessor.ClientID = clientID;
                                accessor.ClientSecret = clientSecret;
                                accessor.BaseLocation = baseLocation;
                                accessor.ISOCountry = countryCode;
                                accessor.ISOCurrency = currencyCode;
                                accessor.EndPoints = endpoints;
                                accessor.ClientApplication = clientApplication;
                                accessors.Add(accessor);
                                foundSetting = true;
                            }
                        }
                    }
                    // Stops after the first document that produced any accessor. If the custom
                    // file defines one valid accessor, none from the default file are added; the
                    // lists are not merged.
                    if (foundSetting)
                    {
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Accessors added before the exception are still returned.
                LogHelper.LogError(ex.Message);
            }
            

            return accessors;
        }

        private string GetNodeValue(XmlNode node)
        {
            bool isEncrypted = false;
            string returnValue = string.Empty;

            // A value counts as encrypted only when the Encrypted attribute is exactly "1".
            XmlNode encryptedNode = node.Attributes.GetNamedItem("Encrypted");
            if (encryptedNode != null)
            {
                isEncrypted = encryptedNode.InnerXml == "1";
            }

            if (isEncrypted)
            {
                // Encrypted text is read through InnerXml, and plain text through InnerText, which
                // decodes entities.
                returnValue = Decrypt(node.InnerXml);
            }
            else
            {
                returnValue = node.InnerText;
            }

            return returnValue;
        }

        /// <summary>
        /// The first two characters of the stored text vary the key, and the rest is Base64
        /// ciphertext. For input starting "AB", the character codes 65 and 66 are appended in
        /// reverse order, giving the suffix "6665". An empty input or any failure returns "".
        /// GetAPIAccessors then treats that as a missing value and skips the accessor.
        /// </summary>
        private string Decrypt(string EncryptedText)
        {
            string passPhrase = "PASSPHRASE_PLACEHOLDER";		// can be any string, order is critical
            int int1;
            int int2 = 0;
            string myDecryptedString = string.Empty;
            TripleDESCryptoServiceProvider myTripleDES = new TripleDESCryptoServiceProvider();

            if (EncryptedText.Length > 0)
            {
                //Convert the ASCII string into a byte array
                Byte[] textArray = Encoding.ASCII.GetBytes(EncryptedText);

                //Get the first 2 bytes and convert them to integer
                int2 = System.Convert.ToInt32((Byte)textArray[0]);
                int1 = System.Convert.ToInt32((Byte)textArray[1]);

                //Add the order to the passphrase
                passPhrase = passPhrase + int1.ToString() + int2.ToString();

                // The default TripleDES key size is 192 bits, so 24 bytes are needed; the 20-byte
                // SHA-1 hash is padded with zeros to that length. The IV uses the same method on
                // an empty string, cut to the 8-byte block size.
                myTripleDES.Key = TruncateHash(passPhrase, myTripleDES.KeySize / 8);
                myTripleDES.IV = TruncateHash("", myTripleDES.BlockSize / 8);

                //Convert the encrypted text string into a byte array
                //Ignore the first two characters when converting to byte[]
                Byte[] sourceArray;
                try
                {
                    // Substring(2) drops the two key characters before Base64 decoding.
                    // FlushFinalBlock removes the padding and throws when it does not check out,
                    // which lands in the empty catch.
                    sourceArray = Convert.FromBase64String(EncryptedText.Substring(2));
                    MemoryStream memoryStream = new MemoryStream();
                    CryptoStream cryptoStream = new CryptoStream(memoryStream, myTripleDES.CreateDecryptor(), CryptoStreamMode.Write);
                    cryptoStream.Write(sourceArray, 0, sourceArray.Length);
                    cryptoStream.FlushFinalBlock();
                    // The plaintext bytes are read as UTF-16LE.
                    myDecryptedString = Encoding.Unicode.GetString(memoryStream.ToArray());
                }
                catch
                {
                }

            }

            return myDecryptedString;
        }
        /// <summary>
        /// Hashes the UTF-16LE bytes of the key with SHA-1, giving 20 bytes. Array.Resize then cuts
        /// the hash to the first 8 bytes for a length of 8, or pads it with 4 zero bytes for a
        /// length of 24.
        /// </summary>
        private byte[] TruncateHash(string key, int length)
        {
            SHA1CryptoServiceProvider sha1 = new SHA1CryptoServiceProvider();
            byte[] arr = Encoding.Unicode.GetBytes(key);
            byte[] hash = sha1.ComputeHash(arr);
            Array.Resize(ref hash, length);

            return hash;
        }
    }
}
