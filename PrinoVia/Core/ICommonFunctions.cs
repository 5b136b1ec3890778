/*
 * Declares device services: identifiers, file download into a PCLStorage folder and launching, app
 * closing, SD path and permission, and a test notification.
 */
using PCLStorage;
using System.Threading.Tasks;

namespace PrinoVia.Core
{
    public interface ICommonFunctions
    {
        string GetDeviceId();
        string GetDeviceModel();
        bool NeedBackbutton();
        Task<bool> DownloadFile(string fileUrl, string fileName, IFolder folder);
        Task<bool> LaunchFile(IFile file);
        void CloseApp();
        void CreateTestNotification();
        string GetSDPath();
        void GetSDPermission();
    }
}
