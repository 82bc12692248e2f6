namespace VisionWifi.Properties
{
    internal class Resources
    {

        #region Internal Fields ----------------------------------------------------------------------------------

        private static System.Resources.ResourceManager _resMgr;

        private static System.Globalization.CultureInfo _resCulture;

        #endregion Internal Fields -------------------------------------------------------------------------------

        #region Constructors -------------------------------------------------------------------------------------

        internal Resources()
        {
        }

        #endregion Constructors ----------------------------------------------------------------------------------

        #region Public Properties --------------------------------------------------------------------------------

        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if ((_resMgr == null))
                {
                    System.Resources.ResourceManager temp = new System.Resources.ResourceManager("VisionWifi.Properties.Resources", typeof(Resources).Assembly);
                    _resMgr = temp;
                }
                return _resMgr;
            }
        }

        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static System.Globalization.CultureInfo Culture
        {
            get
            {
                return _resCulture;
            }
            set
            {
                _resCulture = value;
            }
        }

        #endregion Public Properties -----------------------------------------------------------------------------
    }
}
