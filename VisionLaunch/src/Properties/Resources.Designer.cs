namespace VisionLaunch.Properties
{
    internal class Resources
    {
        private static System.Resources.ResourceManager _resMgr;
        private static System.Globalization.CultureInfo _resCulture;

        internal Resources()
        {
        }

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        public static System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (_resMgr == null)
                {
                    System.Resources.ResourceManager resMgr = new System.Resources.ResourceManager("VisionLaunch.Properties.Resources", typeof(Resources).Assembly);
                    _resMgr = resMgr;
                }
                return _resMgr;
            }
        }

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        public static System.Globalization.CultureInfo Culture
        {
            get { return _resCulture; }
            set { _resCulture = value; }
        }
    }
}
