using System;
using System.IO;
using System.Windows.Forms;

namespace JalreNex
{
    /// <summary>
    /// The folder tree and file list of the programs' own file dialogs (EasySense's and VisionWifi's
    /// FileDialog).
    /// </summary>
    public static class FileDialogTree
    {
        /// <summary>
        /// The names (without folder) of the files in strPath that match the selected filter
        /// (astrFilters, nFilterIndex counted from 1), sorted; null when there are none.
        /// </summary>
        public static string[] GetFilteredList(string strPath, string[] astrFilters, int nFilterIndex)
        {
            if (astrFilters == null || nFilterIndex < 1 || nFilterIndex > astrFilters.Length)
                return null;
            if (Directory.Exists(strPath) == false)
                return null;

            string[] astrFound = Directory.GetFiles(strPath, astrFilters[nFilterIndex - 1]);
            if (astrFound.Length < 1)
                return null;

            for (int x = 0; x < astrFound.Length; x++)
                astrFound[x] = Path.GetFileName(astrFound[x]);
            Array.Sort(astrFound);
            return astrFound;
        }

        /// <summary>
        /// Opens the tree at the initial directory: each folder of its tree path ("Memory Stick" for
        /// the USB disk, "User Files" for \DataFlash\User Files) is expanded, and the last one found is
        /// selected, which lists its files. Without an initial directory the first root is selected.
        /// </summary>
        public static void OpenInitial(TreeView tvDir, string strDir, string strUsbDisk, string strTopDir)
        {
            if (tvDir.Nodes.Count < 1)
                return;

            string strTreePath = strDir;
            if (strTreePath.StartsWith(strUsbDisk))
                strTreePath = "Memory Stick" + strTreePath.Substring(strUsbDisk.Length);
            else if (strTreePath.StartsWith(strTopDir))
                strTreePath = "User Files" + strTreePath.Substring(strTopDir.Length);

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
    }
}
