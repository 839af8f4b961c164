/*
 * Keeps one process-wide SettingsHelper that, on first access, loads stored user data (email,
 * activation code, hash and a hardware-ID generator) from the application data folder. Init
 * chooses the source by bundle: for AirMagic only User.bin read as SeldazaUserData; for other
 * bundles the older UserSettings.xml or User.dat first, then User.bin read as UserData. Whatever
 * loads is copied into the single _userData object, and UserHwIdGenerationMethod falls back to the
 * newest generator when nothing loaded. A string join helper is also offered.
 */
using System;
using Installer.Enums;
using System.IO;
using System.Linq;
using System.Collections.Generic;


using Installer.DataModels;
using Installer.Helpers.HardwareID;

namespace Installer.Helpers
{
    public class SettingsHelper
    {
        #region - Singleton Private -

        /// <summary>
        /// Checked once without the lock and again inside it, so concurrent first calls create only
        /// one instance.
        /// </summary>
        private static volatile SettingsHelper _instance;
        private static readonly object syncRoot = new object();

        #endregion
        #region - Auxiliary Consts -

        private const string UserDataFileNameVersion0_UserSettingsUnencripted = "UserSettings.xml";
        private const string UserDataFileNameVersion1_UserSettingsEncripted = "User.dat";
        private const string UserDataFileNameVersion2_UserDataHwIdGenerationMethodEncripted = "User.bin";
        #endregion

        #region - Locals -

        private string _userDataFilePath;
        /// <summary>
        /// Set only when one of the load paths in Init succeeds.
        /// </summary>
        private bool _isUserDataLoaded;
        private readonly UserData _userData;       
        #endregion

        #region - Construct -

        private SettingsHelper()
        {
            this._userData = new UserData();
        }
        #endregion

        public static SettingsHelper Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (syncRoot)
                    {
                        if (_instance == null)
                        {
                            _instance = new SettingsHelper();
                            _instance.Init();
                        }
                    }
                }

                return _instance;
            }
        }
        #region - Properties -

        /// <summary>
        /// Returns a new V3 generator when no user data was loaded.
        /// </summary>
        public HardwareInfoGenerator UserHwIdGenerationMethod
        {
            get
            {
                if (!_isUserDataLoaded)
                {
                    return GetLatestHwIdGenerationMethod();
                }

                return _userData.HardwareInfoGenerator;
            }
        }
        #endregion

        #region - Auxiliary methods -

        /// <summary>
        /// Joins with the separator between items only: ["a","b","c"] with "," gives "a,b,c"; null
        /// or empty input gives an empty string.
        /// </summary>
        public static string Aggregate(IEnumerable<string> stringList, string separator = "")
        {
            var result = new System.Text.StringBuilder();

            if (stringList == null)
            {
                return string.Empty;
            }

            var stringArr = stringList.ToArray();

            if (stringArr.Length == 0)
            {
                return string.Empty;
            }

            for (var i = 0; i < stringArr.Length - 1; i++)
            {
                result.Append(stringArr[i]).Append(separator);
            }

            result.Append(stringArr[stringArr.Length - 1]);
            return result.ToString();
        }
        #endregion

        /// <summary>
        /// Decrypts the User.bin file, parses it as UserData and copies it into the target. A
        /// missing file or any exception gives false.
        /// </summary>
        private bool LoadUserData(UserData userData)
        {
            if (!File.Exists(_userDataFilePath))
            {
                return false;
            }

            bool result;
            try
            {
                string decryptedString = CryptHelper.Decrypt(File.ReadAllText(_userDataFilePath), "<user-data-key>");
                    var item = new UserData();
                    if (string.IsNullOrEmpty(decryptedString))
                    {
                        item.HardwareInfoGenerator = GetLatestHwIdGenerationMethod();
                    }

                    EncodingHelper.FromXmlString(ref item, decryptedString);

                    item.CopyTo(userData);

                    // check deserialization
                    if (userData.HardwareInfoGenerator == null)
                    {
                        // When deserialization did not restore the generator, the stored number
                        // chooses it: 0 gives V1, 1 gives V2, 2 gives V3, and anything else the
                        // latest.
                        switch (item.HwIdGenerationMethod)
                        {
                            case 0:
                                userData.HardwareInfoGenerator = new HardwareIDGeneratorV1();
                                break;
                            case 1:
                                userData.HardwareInfoGenerator = new HardwareIDGeneratorV2();
                                break;
                            case 2:
                                userData.HardwareInfoGenerator = new HardwareIDGeneratorV3();
                                break;
                            default:
                                userData.HardwareInfoGenerator = GetLatestHwIdGenerationMethod();
                                break;
                        }
                    }

                    result = true;
                }
                catch (Exception ex)
                {
                    result = false;
                }

            return result;
        }

        /// <summary>
        /// Prefers the encrypted User.dat over UserSettings.xml when both exist, and converts the
        /// result through GetUserData; null when neither exists or reading fails.
        /// </summary>
        private UserData GetOldUserData()
        {
            var userDataV0 = Path.Combine(ApplicationHelper.Data.AppDataFolderPath,
                UserDataFileNameVersion0_UserSettingsUnencripted);

            var userDataV1 = Path.Combine(ApplicationHelper.Data.AppDataFolderPath,
                UserDataFileNameVersion1_UserSettingsEncripted);

            var encrypted = File.Exists(userDataV1);

            if (!File.Exists(userDataV0) && !encrypted)
            {
                return null;
            }

            var filePath = encrypted
                ? userDataV1
                : userDataV0;

            try
            {
                var data = File.ReadAllText(filePath);

                if (encrypted)
                {
                    data = CryptHelper.Decrypt(data);
                }

                var userSettings = new UserSettings();
                EncodingHelper.FromXmlString(ref userSettings, data);
                return GetUserData(userSettings);
            }
            catch (Exception ex)
            {
            }

            return null;
        }

        /// <summary>
        /// Reads the same User.bin path as LoadUserData but with its own key and the
        /// SeldazaUserData format; null on a missing file or any failure.
        /// </summary>
        private UserData GetAirUserData()
        {
            if (!File.Exists(_userDataFilePath))
            {
                return null;
            }

            try
            {
                string decryptedString = CryptHelper.Decrypt(File.ReadAllText(_userDataFilePath),
                    "<air-user-data-key>");
                var item = new SeldazaUserData();
                EncodingHelper.FromXmlString(ref item, decryptedString);

                return GetUserData(item);
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        public HardwareInfoGenerator GetLatestHwIdGenerationMethod()
        {
            return new HardwareIDGeneratorV3();
        }

        /// <summary>
        /// The file path must be set before either loader runs. For AirMagic a failed read leaves
        /// nothing loaded, without falling back to LoadUserData; for other bundles the older files
        /// win over User.bin.
        /// </summary>
        private void Init()
        {
            _userDataFilePath = Path.Combine(ApplicationHelper.Data.AppDataFolderPath,
                    UserDataFileNameVersion2_UserDataHwIdGenerationMethodEncripted);
            var isAir = ApplicationHelper.Data.Custom.BundleId == BundleIdEnum.AirMagic;

            var userData = isAir
                ? GetAirUserData()
                : GetOldUserData();
            
            if (userData != null)
            {
                userData.CopyTo(_userData);
                _isUserDataLoaded = true;
            }
            else
            {
                _isUserDataLoaded = !isAir && LoadUserData(_userData);
            }
        }

        /// <summary>
        /// The IsExtended flag chooses V2, otherwise V1.
        /// </summary>
        private UserData GetUserData(UserSettings userSettings)
        {
            var userData = new UserData
            {
                Email = userSettings.Email,
                ActivationCode = userSettings.ActivationCode,
                Hash = userSettings.Hash,
                HardwareInfoGenerator = userSettings.IsExtended
                    ? new HardwareIDGeneratorV2()
                    : new HardwareIDGeneratorV1()
            };

            return userData;
        }

        private UserData GetUserData(SeldazaUserData airUserData)
        {
            var result = new UserData();

            result.Email = airUserData.Email;
            result.ActivationCode = airUserData.Code;
            result.Hash = airUserData.Hash;
           
            // Unknown numbers map to V3, the same as 2.
            switch (airUserData.HwIdGenerationMethod)
            {
                case 0:
                    result.HardwareInfoGenerator = new HardwareIDGeneratorV1();
                    break;
                case 1:
                    result.HardwareInfoGenerator = new HardwareIDGeneratorV2();
                    break;
                case 2:
                    result.HardwareInfoGenerator = new HardwareIDGeneratorV3();
                    break;
                default:
                    result.HardwareInfoGenerator = new HardwareIDGeneratorV3();
                    break;
            }

            return result;
        }

    }
}
