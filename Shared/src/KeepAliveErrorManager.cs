namespace Shared
{
    /// <summary>
    /// Counts the keepalive requests of a device that failed in a row. In loose mode the
    /// keepalive period (DIV_FACTOR x the base period) is doubled instead of giving up; the
    /// first answer after that restores the period and raises onNotifyKeepAliveRestored.
    /// </summary>
    public class KeepAliveErrorManager
    {
        public delegate void OnNotifyKeepAliveRestored();
        public event OnNotifyKeepAliveRestored onNotifyKeepAliveRestored;

        const uint DIV_FACTOR_MAX = 8;

        int max_attempt;
        int attempt = 0;
        uint div_factor = 1;

        public bool DisableAll = false;
        public bool KeepAliveLooseMode = false;

        public KeepAliveErrorManager(int _max_attempt)
        {
            max_attempt = _max_attempt;
        }

        public int Attempt
        {
            get { return attempt; }
        }

        public uint DIV_FACTOR
        {
            get { return div_factor; }
        }

        public bool DisableManager
        {
            get { return !GeneralSWSettingsManager.Instance.KeepAliveManager; }
        }

        public KeepAliveErrorManagerRet NewAttempt()
        {
            if (DisableManager)
                return KeepAliveErrorManagerRet.Continue;

            attempt++;
            if (attempt < max_attempt)
                return KeepAliveErrorManagerRet.Continue;

            if (KeepAliveLooseMode && div_factor < DIV_FACTOR_MAX)
            {
                div_factor *= 2;
                attempt = 0;
                return KeepAliveErrorManagerRet.ChangeInterval;
            }
            return KeepAliveErrorManagerRet.Error;
        }

        public void ResetAttempt()
        {
            attempt = 0;
            if (div_factor != 1)
            {
                div_factor = 1;
                onNotifyKeepAliveRestored?.Invoke();
            }
        }
    }
}
