/*
 * Lists, downloads and deletes folders and files on a remote target through a RemoteSystem logged
 * in as root. Listing builds an ls shell command and wraps the result in GetFilesResult. Directory
 * download first replaces the connection with a fresh one and checks it. The other operations
 * reuse whatever connection the field currently holds. The three progress methods have empty
 * bodies, so any progress RemoteSystem reports back to this instance is dropped.
 */
using JR6000.JB70;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using Renci.SshNet;
using Renci.SshNet.Sftp;
using Renci.SshNet.Common;
using System.Security;

namespace GALTAVEX.ZENDEVEL
{
    class ESN_LogFilesHandler : FormUpgradeInterface
    {
        /// <summary>
        /// Shared by every operation; DownloadDirectory replaces it, so the calls after a download
        /// use the new connection.
        /// </summary>
        RemoteSystem remote;
        public const string logPath = "/opt/Logs";
        public const string strPDF_folder_CH1 = "ESN_Echogram_Files/Ch1";
        public const string strPDF_folder_CH2 = "ESN_Echogram_Files/Ch2";

        bool running = false;
        bool bESN200 = false;

        string strTargetIp = "";
        public ESN_LogFilesHandler(string strTargetIp)
        {
            this.strTargetIp = strTargetIp;
            remote = new RemoteSystem(this, strTargetIp, "root", "YOUR_PASSWORD");

        }

        public GetFilesResult getListOfFolders(string path)
        {
            GetFilesResult result = getList(path);
            return result;
        }

        // linux command
        public GetFilesResult getList(string strPath)
        {
            // A null or empty path sends a bare ls, which lists the remote shell's working
            // directory; any other path is quoted so spaces or shell characters stay one argument.
            string command = string.IsNullOrEmpty(strPath) ? "ls " : "ls " + QuoteShellArgument(strPath);
            RemoteCommandResult result = remote.executeCommand(command);
            return new GetFilesResult(result);
        }

        // 셸 인자로 그대로 전달되도록 작은따옴표로 감쌈
        private static string QuoteShellArgument(string value)
        {
            // Each single quote closes the quoted run, adds an escaped quote and reopens it, e.g.
            // a'b becomes 'a'\''b'. A null value would throw, so getList checks before calling.
            return "'" + value.Replace("'", "'\\''") + "'";
        }

        // 폴더 아래 파일 다운로드
        public bool DownloadDirectory(string targetPath, string localPath, RemoteSystem.DelegateDownloadDir delegateProgress)
        {
            // Drops the previous session before reconnecting, so a stale or broken connection does
            // not carry into the transfer.
            if (remote != null) remote.disconnectAll();
            remote = new RemoteSystem(this, strTargetIp, "root", "YOUR_PASSWORD");

            if (remote.checkConnection())
            {
                bool bReturn = remote.DownloadDirectory(targetPath, localPath, delegateProgress);
                return bReturn;
            }
            else
            {
                // On a failed check the new instance is disconnected and false is returned without
                // attempting any transfer.
                disconnectTarget();
                return false;
            }
        }

        // 폴더 삭제
        public void DeleteDirectory(string targetPath)
        {
            // No connection check is made here or in DeleteInsideDirectory; they rely on the
            // current state of remote.
            remote.deleteFolderRecursive(targetPath);
        }

        // 폴더 아래 파일 삭제
        public void DeleteInsideDirectory(string targetPath)
        {
            remote.deleteInsideFolderRecursive(targetPath);
        }

        // 파일 다운로드
        public bool downloadFile(string localPath, string strRemoteFile, RemoteSystem.FileReceivingProgressDelegate delegateProgress)
        {
            // The outcome of checkConnection is ignored; the download is tried regardless and only
            // its own result is returned.
            remote.checkConnection();
            return remote.getRemoteFile(localPath, strRemoteFile, delegateProgress);
        }

        // 파일 삭제
        public void deleteFile(string filePath)
        {
            remote.checkConnection();
            remote.deleteFile(filePath);
        }

        private void disconnectTarget()
        {
            if (remote != null) remote.disconnectAll();
        }

        /// <summary>
        /// Empty handlers: progress sent to this instance is discarded.
        /// </summary>
        public void showProgress(int nUpgrProgress)
        {
        }
        public void showProgressInfo(int nUpgrProgress, string msg)
        {
        }
        public void appendProgressInfo(string msg)
        {
        }
    }
}
