using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Xml.Serialization;
using ChromiumConcept.BusinessLayer.Constants;
using ChromiumConcept.BusinessLayer.Enumerations;
using log4net;
using Microsoft.Win32;

namespace ChromiumConcept.Util
{
    /// <summary>
    /// The licence: the customer's details, the machines it is for and its expiration. A licence
    /// file is this class serialized as XML and encrypted with EncDec; the stored licence lives
    /// beside the presets under LocalApplicationData.
    /// </summary>
    public class CustomerProperties
    {
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// The key the licence file and the trial start date are encrypted with.
        /// </summary>
        internal const string EncryptionKey = "ENCRYPTION_KEY_PLACEHOLDER";

        private const string StartDateValueName = "StartDate";

        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string BusinessName { get; set; }
        public string Email { get; set; }
        public string TelNumber { get; set; }
        public int MonitorsNum { get; set; }
        public LicenseTypes LicenseType { get; set; }
        public string Version { get; set; }
        public string AmazonOrderId { get; set; }
        public List<string> MacAddresses { get; set; } = new List<string>();
        public DateTime? ExpirationData { get; set; }

        /// <summary>
        /// The folder of the stored licence and the presets.
        /// </summary>
        internal static string DataFolder => Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            DesktopConstants.PublisherName, DesktopConstants.ApplicationName);

        private static string LicensePath => Path.Combine(DataFolder, DesktopConstants.LicenseFilename);

        /// <summary>
        /// In trial until a licence is stored.
        /// </summary>
        public static bool IsTrial()
        {
            return !File.Exists(LicensePath);
        }

        /// <summary>
        /// In trial: the trial start date plus one month is after the time server's date.
        /// Otherwise: the stored licence names one of this machine's MAC addresses and has not
        /// expired. False when anything fails, the time server included.
        /// </summary>
        public static bool IsValid()
        {
            try
            {
                if (IsTrial())
                {
                    var startDate = Convert.ToDateTime(EncDec.Decrypt(RegistryGetStartDate(), true, EncryptionKey));
                    return startDate.AddMonths(1) > SSHUtilities.GetDate();
                }
                var license = LoadDecrypted();
                return license != null && IsForThisMachine(license) &&
                       (license.ExpirationData == null || license.ExpirationData > SSHUtilities.GetDate());
            }
            catch (Exception ex)
            {
                Log.Error("License check failed.", ex);
                return false;
            }
        }

        /// <summary>
        /// The stored licence, or null when there is none or it cannot be read.
        /// </summary>
        public static CustomerProperties LoadDecrypted()
        {
            return IsTrial() ? null : Read(LicensePath);
        }

        /// <summary>
        /// Stores a blank licence.
        /// </summary>
        public static void InitLicense()
        {
            new CustomerProperties().Write(LicensePath);
        }

        /// <summary>
        /// The physical addresses of this machine's network interfaces.
        /// </summary>
        public static List<string> GetMACAddresses()
        {
            return NetworkInterface.GetAllNetworkInterfaces()
                .Select(n => n.GetPhysicalAddress().ToString())
                .Where(address => address.Trim('0').Length > 0)
                .Distinct()
                .ToList();
        }

        /// <summary>
        /// The encrypted trial start date; the first call stores the time server's date.
        /// </summary>
        public static string RegistryGetStartDate()
        {
            using (var key = Registry.CurrentUser.CreateSubKey(
                $@"Software\{DesktopConstants.PublisherName}\{DesktopConstants.ApplicationName}"))
            {
                if (key.GetValue(StartDateValueName) == null)
                {
                    key.SetValue(StartDateValueName, EncDec.Encrypt(SSHUtilities.GetDate().ToString(), true, EncryptionKey));
                }
                return key.GetValue(StartDateValueName).ToString();
            }
        }

        /// <summary>
        /// Reads the licence file; only a licence for this machine becomes the stored licence, and
        /// isAppLicensed then tells whether it is valid.
        /// </summary>
        public static void Activate(string path, ref bool isAppLicensed)
        {
            isAppLicensed = false;
            var license = Read(path);
            if (license != null && IsForThisMachine(license))
            {
                license.Write(LicensePath);
                isAppLicensed = IsValid();
            }
        }

        /// <summary>
        /// Writes this licence to a file in the licence file format.
        /// </summary>
        internal void Write(string path)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (var writer = new StringWriter())
            {
                new XmlSerializer(typeof(CustomerProperties)).Serialize(writer, this);
                File.WriteAllText(path, EncDec.Encrypt(writer.ToString(), true, EncryptionKey));
            }
        }

        /// <summary>
        /// Reads a file in the licence file format, or gives null when it cannot be read.
        /// </summary>
        internal static CustomerProperties Read(string path)
        {
            try
            {
                using (var reader = new StringReader(EncDec.Decrypt(File.ReadAllText(path), true, EncryptionKey)))
                {
                    return (CustomerProperties)new XmlSerializer(typeof(CustomerProperties)).Deserialize(reader);
                }
            }
            catch (Exception ex)
            {
                Log.Error("License file can not be read: " + path, ex);
                return null;
            }
        }

        private static bool IsForThisMachine(CustomerProperties license)
        {
            return license.MacAddresses != null && license.MacAddresses.Intersect(GetMACAddresses()).Any();
        }
    }
}
