/*
 * Carries the user's account values and hardware-id generator. Only the four plain values are
 * serialized, because the generator is marked XmlIgnore.
 */
using System.Xml.Serialization;
using Installer.Helpers.HardwareID;

namespace Installer.DataModels
{
    /// <summary>
    /// The user's data (User.bin) and the hardware-id generator chosen for the user.
    /// </summary>
    public class UserData
    {
        public string Email { get; set; }

        public string ActivationCode { get; set; }

        public string Hash { get; set; }

        public int HwIdGenerationMethod { get; set; }

        [XmlIgnore]
        public HardwareInfoGenerator HardwareInfoGenerator { get; set; }

        /// <summary>
        /// Copies every property; the generator is copied by reference, so both objects share one
        /// instance.
        /// </summary>
        public void CopyTo(UserData userData)
        {
            userData.Email = Email;
            userData.ActivationCode = ActivationCode;
            userData.Hash = Hash;
            userData.HwIdGenerationMethod = HwIdGenerationMethod;
            userData.HardwareInfoGenerator = HardwareInfoGenerator;
        }
    }
}
