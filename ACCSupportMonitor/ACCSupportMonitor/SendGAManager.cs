/*
 * Lazily creates a single SendGAManager whose ga_client is built by GAFactory for the Support key
 * and shared by callers such as the toast click handler.
 */
using Alririo.CareCenter.ACCUtilities;

namespace ACCSupportMonitor
{
    internal class SendGAManager
    {
        #region Singleton

        private static SendGAManager _instance;

        public static SendGAManager Inst
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new SendGAManager();
                }
                return _instance;
            }
        }

        #endregion

        private SendGAManager()
        {
            ga_client = gaFactory.CreateGAClient(Alririo.CareCenter.ACCUtilities.GADefine.KeyName.Support);
        }


        /// <summary>
        /// Field initializers run before the constructor body, so gaFactory is already set when the
        /// constructor uses it.
        /// </summary>
        private GAFactory gaFactory = new GAFactory();
        public GAFactory.IGA ga_client;
    }
}
