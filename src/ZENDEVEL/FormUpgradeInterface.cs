namespace GALTAVEX.ZENDEVEL
{
    /// <summary>
    /// What an upgrade reports to the window that runs it; called from pool threads.
    /// </summary>
    public interface FormUpgradeInterface
    {
        void showProgress(int progress);

        void showProgressInfo(int progress, string info);

        void appendProgressInfo(string info);
    }
}
