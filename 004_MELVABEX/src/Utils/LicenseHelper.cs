using MELVABEX.Models.Entity;

namespace MELVABEX.Utils
{
    /// <summary>The installation's licence as the login page reads it.</summary>
    public static class LicenseHelper
    {
        /// <summary>The licence record with its certificate read; null while no valid licence is stored.</summary>
        public static ClientFlage GetFlag()
        {
            try
            {
                return PELVORAAnswerBase.GetCurFlage();
            }
            catch (LicenseException)
            {
                return null;
            }
        }

        /// <summary>The key of this edition (appSettings "UKey"), the name its licence is issued under.</summary>
        public static string UKey
        {
            get { return Ext.UKey; }
        }

        /// <summary>The licence state, with the message of the last check.</summary>
        public static LicenseState GetLicenseState(out string message)
        {
            var state = PELVORAAnswerBase.GetLicenseState();
            message = PELVORAAnswerBase.LicenseMessage;
            return state;
        }
    }
}
