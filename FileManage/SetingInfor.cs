/*
 * Keeps the settings read from SetInfor.json as raw strings in one lazily created shared instance;
 * the cleaners parse the keep-day counts when they run.
 */
namespace FileManage
{
    class SetingInfor
    {
        private static SetingInfor instance;
        public static SetingInfor Instance
        {
            get
            {
                if (null == instance)
                {
                    instance = new SetingInfor();
                }
                return instance;
            }
        }

        public string SleepTime;
        /// <summary>
        /// Null until settings load; read through Int32.Parse.
        /// </summary>
        public string LogKeepDays;
        public string ImageKeepDays;
        public string IsHadSetingSelfStart;

        public SetingInfor()
        {
        }
    }
}
