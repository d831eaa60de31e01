namespace GALTAVEX.ZENDEVEL
{
    /// <summary>
    /// What a firmware download reports to the window that runs it; called from its worker thread.
    /// </summary>
    public interface IFirmwareDownloader
    {
        void showProgressInfo(int progress, string info);

        void onDownloadError();

        void onDownloadFinished();

        void appendProgressText(string text);

        void showProgress(int progress);
    }
}
