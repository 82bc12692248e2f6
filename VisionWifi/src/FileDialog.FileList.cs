/*
 * Hands listing and first opening to FileDialogTree with this dialog's filters and filter index,
 * or its tree, USB disk and top folder.
 */
using JalreNex;

namespace VisionWifi
{
    public partial class FileDialog
    {
        #region Private Methods
        private void GetFilteredList(string strPath, out string[] astrFiles)
        {
            astrFiles = FileDialogTree.GetFilteredList(strPath, m_astrFilters, m_nFilterIndex);
        }

        private void OpenInitial(string strDir)
        {
            FileDialogTree.OpenInitial(tvDir, strDir, m_strUsbDisk, m_strTopDir);
        }
        #endregion
    }
}
