/*
 * Carries a message text with flags for whether it involves a config, project file or database
 * update. A Handled flag lets consumers mark it dealt with, and every value stays settable after
 * construction.
 */
namespace ValtaTo.Interfaces
{
    public sealed class ThingsToDoMessage
    {
        private bool _isDatabaseUpdate;
        private bool _isConfigUpdate;
        private bool _isProjectFileUpdate;
        /// <summary>
        /// The constructor never sets this, so each new message starts unhandled (false).
        /// </summary>
        private bool _handled;
        private string _msg = "";

        /// <summary>
        /// Positional booleans go config, project file, database, which differs from the field
        /// order above.
        /// </summary>
        public ThingsToDoMessage(bool isConfigUpdate, bool isProjectFileUpdate, bool isDatabaseUpdate,string msg)
        {
            _isConfigUpdate = isConfigUpdate;
            _isProjectFileUpdate = isProjectFileUpdate;
            _isDatabaseUpdate = isDatabaseUpdate;
            _msg = msg;
        }


        public bool IsDatabaseUpdate { get { return _isDatabaseUpdate; } set { _isDatabaseUpdate = value; } }

        public bool IsConfigUpdate { get { return _isConfigUpdate; } set { _isConfigUpdate = value; } }

        public bool IsProjectFileUpdate { get { return _isProjectFileUpdate; } set { _isProjectFileUpdate = value; } }

        public string Message { get { return _msg; } set { _msg = value; } }

        public bool Handled { get { return _handled; } set { _handled = value; } }
    }
}
