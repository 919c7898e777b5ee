/*
 * Collects the registration code's fixed file names, URL lookup keys, button labels, default data
 * values and web addresses as constants in one static class. Because they are const, their values
 * are copied into each compiled caller, so a change only takes effect in assemblies rebuilt
 * against it.
 */
using CommLib;
using System.Windows;

namespace ACCSupportMonitor
{
    public static class ARDefine
    {
		public const string APPDATA_DIRECTORY = @"Alririo Registration";
		public const string URLRedirectionFile = @"URLRedirection.dat";
		public const string URLRedirectionXMLFile = @"URLRedirection.xml";
		/// <summary>
		/// These two hold key names, not addresses.
		/// </summary>
		public const string URLKEY_WEBSERVICE = @"URL1";
		public const string URLKEY_WEBREGISTRATION = @"URL2";
		public const string REGISTRATIONDATA_OUTPUTFILE = @"RegistrationData.xml";
        /// <summary>
        /// Both blob names are bare file names with no directory part.
        /// </summary>
        public const string SESSIONKEYBLOB_FILENAME = @"SessionKey.blob";
        public const string TIMESTAMP_FILENAME = @"timestamp.blob";

        public const string SIGN_IN = @"Sign In";
        public const string SIGN_UP = @"Sign Up";

		/// <summary>
		/// A Windows locale identifier kept as an int, the only non-string constant here.
		/// </summary>
		public const int	DATA_DEFAULT_CULTURELCID	= 1033;
		public const string DATA_INVALIDSN = @"Invalid SN";
		public const string DATA_SURVEYVERSION = @"1.0";
        public const string DATA_NONE = @"None";
        /// <summary>
        /// Decimal text for 0xFFFFFF, the largest 24-bit number, where each 8-bit color channel is
        /// 255.
        /// </summary>
        public const string COLOR_WHITE = @"16777215";

        public const string WEBSERVICE_UAT_URL = @"http://go.brand-a.example/?id=73737";
        public const string WEBSERVICE_UAT_ResultSite = @"https://beta.brand-a.example/myaccount/page1n.do";
        public const string WEBSERVICE_EMAILTYPE = @"EmailAddress";
        public const string WEBSERVICE_PHONETYPE = @"Phone";
        public const string WEBSERVICE_POSTALTYPE = @"PostalAddress";

        public const string FORGOTTENPASSWORD_DATA_FILENAME = @"GREG_ForgettenPasswordURL.xml";
        /// <summary>
        /// Each brand's UAT and non-UAT forgotten-password constant holds the same string.
        /// </summary>
        public const string FORGOTTENPASSWORD_GOURL_UAT_ALRIRIO = @"http://go.brand-a.example/?id=16259";
        public const string FORGOTTENPASSWORD_GOURL_UAT_TELMETIX = @"http://go.brand-b.example/?id=16262";
        public const string FORGOTTENPASSWORD_GOURL_UAT_QUADELIO = @"http://go.brand-c.example/?id=16260";
        public const string FORGOTTENPASSWORD_GOURL_UAT_GATEWAY = @"http://go.brand-d.example/?id=16261";
        public const string FORGOTTENPASSWORD_GOURL_ALRIRIO = @"http://go.brand-a.example/?id=16259";
        public const string FORGOTTENPASSWORD_GOURL_TELMETIX = @"http://go.brand-b.example/?id=16262";
        public const string FORGOTTENPASSWORD_GOURL_QUADELIO = @"http://go.brand-c.example/?id=16260";
        public const string FORGOTTENPASSWORD_GOURL_GATEWAY = @"http://go.brand-d.example/?id=16261";

        /// <summary>
        /// Unlike the per-brand pairs above, these two differ between UAT and non-UAT.
        /// </summary>
        public const string FORGOTTENPASSWORD_UAT_URL = @"https://beta.brand-a.example/myaccount/forgot_test.html";
        public const string FORGOTTENPASSWORD_URL = @"http://registration.brand-a.example";
    }
}
