using System;
using System.Collections;
using System.Windows.Forms;
using System.IO;

namespace VisionWifi
{
    public partial class FileDialog
    {
        #region Private Methods
        /// <summary>
        /// The names (without folder) of the files in strPath that match the selected filter
        /// (m_astrFilters, FilterIndex counted from 1), sorted; null when there are none.
        /// </summary>
        private void GetFilteredList(string strPath, out string[] astrFiles)
        {
            astrFiles = null;
            if (m_astrFilters == null || m_nFilterIndex < 1 || m_nFilterIndex > m_astrFilters.Length)
                return;
            if (Directory.Exists(strPath) == false)
                return;

            string[] astrFound = Directory.GetFiles(strPath, m_astrFilters[m_nFilterIndex - 1]);
            if (astrFound.Length < 1)
                return;

            for (int x = 0; x < astrFound.Length; x++)
                astrFound[x] = Path.GetFileName(astrFound[x]);
            Array.Sort(astrFound);
            astrFiles = astrFound;
        }

        /// <summary>
        /// Opens the tree at the initial directory: each folder of its tree path ("Memory Stick" for
        /// the USB disk, "User Files" for \DataFlash\User Files) is expanded, and the last one found is
        /// selected, which lists its files. Without an initial directory the first root is selected.
        /// </summary>
        private void OpenInitial(string strDir)
        {
            if (tvDir.Nodes.Count < 1)
                return;

            string strTreePath = strDir;
            if (strTreePath.StartsWith(m_strUsbDisk))
                strTreePath = "Memory Stick" + strTreePath.Substring(m_strUsbDisk.Length);
            else if (strTreePath.StartsWith(m_strTopDir))
                strTreePath = "User Files" + strTreePath.Substring(m_strTopDir.Length);

            TreeNode tnFound = null;
            TreeNodeCollection tncLevel = tvDir.Nodes;
            foreach (string strName in strTreePath.Split('\\'))
            {
                if (strName.Length == 0)
                    continue;
                TreeNode tnNext = null;
                foreach (TreeNode tn in tncLevel)
                {
                    if (string.Compare(tn.Text, strName, true) == 0)
                        tnNext = tn;
                }
                if (tnNext == null)
                    break;
                tnNext.Expand();
                tnFound = tnNext;
                tncLevel = tnNext.Nodes;
            }

            if (tnFound == null)
                tnFound = tvDir.Nodes[0];
            tvDir.SelectedNode = tnFound;
        }
        #endregion
    }
}
