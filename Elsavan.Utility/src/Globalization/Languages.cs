namespace Elsavan.Utility.Globalization
{
    /// <summary>Constants with various language codes.</summary>
    public static class Languages
    {
        /// <summary>Czech</summary>
        public const string Czech = "cs-CZ";

        /// <summary>Danish</summary>
        public const string Danish = "da-DK";

        /// <summary>Dutch</summary>
        public const string Dutch = "nl-NL";

        /// <summary>English (United States)</summary>
        public const string English = "en-US";

        /// <summary>Finnish</summary>
        public const string Finnish = "fi-FI";

        /// <summary>French</summary>
        public const string French = "fr-FR";

        /// <summary>German</summary>
        public const string German = "de-DE";

        /// <summary>Greek</summary>
        public const string Greek = "el-GR";

        /// <summary>Indonesian</summary>
        public const string Indonesian = "id-ID";

        /// <summary>Italian</summary>
        public const string Italian = "it-IT";

        /// <summary>Japanese</summary>
        public const string Japanese = "ja-JP";

        /// <summary>Korean</summary>
        public const string Korean = "ko-KR";

        /// <summary>Norwegian</summary>
        public const string Norwegian = "nb-NO";

        /// <summary>Polish</summary>
        public const string Polish = "pl-PL";

        /// <summary>Portuguese (Brazilian)</summary>
        public const string PortugueseBrazilian = "pt-BR";

        /// <summary>Portuguese (Portugal)</summary>
        public const string PortuguesePortugal = "pt-PT";

        /// <summary>Russian</summary>
        public const string Russian = "ru-RU";

        /// <summary>Chinese (Simplified)</summary>
        public const string ChineseSimplified = "zh-CN";

        /// <summary>Spanish</summary>
        public const string Spanish = "es-ES";

        /// <summary>Swedish</summary>
        public const string Swedish = "sv-SE";

        /// <summary>Thai</summary>
        public const string Thai = "th-TH";

        /// <summary>Turkish</summary>
        public const string Turkish = "tr-TR";

        /// <summary>Vietnamese</summary>
        public const string Vietnamese = "vi-VN";
    }
}
