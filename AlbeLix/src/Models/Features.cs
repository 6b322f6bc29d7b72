namespace AlbeLix.Models {
    /// <summary>
    /// Полный список функций для ситуаций, когда лицензии не выдаётся (Community Edition)
    /// </summary>
    public class Features {
        private bool liteRegistration;
        private bool tipScreen;
        private bool advertisements;
        private bool expires;

        /// <summary>
        /// Reading any of these four properties always returns false, whatever was assigned. The
        /// assigned value is only stored in the private field.
        /// </summary>
        public bool LiteRegistration {
            get { return false; }
            set { liteRegistration = value; }
        }
        public bool TipScreen {
            get { return false; }
            set { tipScreen = value; }
        }
        public bool Advertisements {
            get { return false; }
            set { advertisements = value; }
        }
        public bool Expires {
            get { return false; }
            set { expires = value; }
        }
        public bool UseOptionalRegistration { get; set; }
        public bool CobiRegistration { get; set; }
        public bool UseLicense { get; set; }

        public Features() {
        }

        /// <summary>
        /// This is a memberwise copy. Every field is a bool, so the copy shares nothing with the
        /// source.
        /// </summary>
        public Features DeepCopy() {
            return (Features)MemberwiseClone();
        }
    }
}
