/*
 * Keeps an ordered list of child folders in step with the PDF linked list that stores them. In
 * that list, the parent dictionary's /Child points to the first child and each child's /Next
 * points to the following one. Loading walks the chain into the list. The overridden insert, set,
 * remove and clear hooks of Collection update the list first and then repair /Child, /Next and
 * each folder's Parent.
 */
using System;
using System.Collections.ObjectModel;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.Portfolios
{
    /// <summary>
    /// Represents collection of folders in <see cref="PdfPortfolioFolder"/>.
    /// </summary>
    public class PdfPortfolioFolderCollection : Collection<PdfPortfolioFolder>
    {
        private PdfPortfolioFolder parentFolder;
        private PdfPortfolio portfolio;

        internal PdfPortfolioFolderCollection(PdfPortfolioFolder parentFolder)
        {
            this.parentFolder = parentFolder;
            int index = 0;
            PdfCosDictionary d = parentFolder.UpdateAspect[PdfNames.Child] as PdfCosDictionary;
            while (d != null)
            {
                PdfPortfolioFolder folder = new PdfPortfolioFolder(d);
                // The base insert is called directly, which skips the override's null check,
                // Parent assignment and relinking, because the chain being read is already linked.
                // As a result, Parent stays null on loaded folders.
                base.InsertItem(index, folder);
                index++;
                d = d[PdfNames.Next] as PdfCosDictionary;
            }
        }

        /// <summary>
        /// Parent folder.
        /// </summary>
        public PdfPortfolioFolder Parent
        {
            get { return parentFolder; }
        }

        internal PdfPortfolio BuildBuilder
        {
            get { return portfolio; }
            set { portfolio = value; }
        }

        /// <summary>
        /// Inserts folder at specified index.
        /// </summary>
        /// <param name="index">Index at which folder is inserted.</param>
        /// <param name="newItem">Folder to insert.</param>
        protected override void InsertItem(int index, PdfPortfolioFolder newItem)
        {
            if (newItem == null)
            {
                throw new ArgumentNullException("folder");
            }

            // LinkFolder runs after the base insert so that Count and Items already include the
            // new folder.
            base.InsertItem(index, newItem);
            newItem.Parent = parentFolder;
            LinkFolder(index, newItem);
        }

        /// <summary>
        /// Sets folder at specified index.
        /// </summary>
        /// <param name="index">Index at which folder is set.</param>
        /// <param name="newItem">Folder to set.</param>
        protected override void SetItem(int index, PdfPortfolioFolder newItem)
        {
            if (newItem == null)
            {
                throw new ArgumentNullException("folder");
            }

            PdfPortfolioFolder folder = Items[index];
            // The replaced folder is cut out of the chain first: its predecessor and the folder
            // itself both lose /Next. LinkFolder then links the newcomer to its neighbours.
            PdfCosDictionary d = FindPreviousSibling(folder.UpdateAspect);
            if (d != null)
            {
                d[PdfNames.Next] = null;
            }

            folder.UpdateAspect[PdfNames.Next] = null;
            folder.Parent = null;

            base.SetItem(index, newItem);
            newItem.Parent = parentFolder;
            LinkFolder(index, newItem);
        }

        /// <summary>
        /// Removes folder at specified index.
        /// </summary>
        /// <param name="index">Index for which folder is removed.</param>
        protected override void RemoveItem(int index)
        {
            PdfPortfolioFolder folder = Items[index];
            // The chain is still intact at this point, so FindPreviousSibling can walk from /Child
            // to the removed folder's predecessor. Example: for A→B→C, removing B leaves A's /Next
            // pointing to C.
            base.RemoveItem(index);

            PdfCosDictionary d = FindPreviousSibling(folder.UpdateAspect);
            if (d != null)
            {
                d[PdfNames.Next] = null;
            }

            PdfCosDictionary d2 = folder.UpdateAspect[PdfNames.Next] as PdfCosDictionary;
            if (d != null && d2 != null)
            {
                d[PdfNames.Next] = d2;
            }

            folder.UpdateAspect[PdfNames.Next] = null;
            // The first folder has no predecessor, so /Child moves to the new first item, or is
            // cleared when the list is now empty.
            if (index == 0)
            {
                parentFolder.UpdateAspect[PdfNames.Child] = null;
                if (Count > 0)
                {
                    parentFolder.UpdateAspect[PdfNames.Child] = Items[0].UpdateAspect;
                }
            }

            folder.Parent = null;
        }

        /// <summary>
        /// Clears collection.
        /// </summary>
        protected override void ClearItems()
        {
            parentFolder.UpdateAspect[PdfNames.Child] = null;
            foreach (PdfPortfolioFolder folder in Items)
            {
                // Each child's own subfolders are cleared first, so the whole subtree below this
                // folder is detached, not just one level.
                folder.Folders.Clear();
                folder.UpdateAspect[PdfNames.Next] = null;
                folder.Parent = null;
            }

            base.ClearItems();
        }

        private void LinkFolder(int index, PdfPortfolioFolder folder)
        {
            // index is the folder's new position. At the front, the former first item, now at
            // index 1, becomes its /Next and /Child points to the folder. At the end, the
            // predecessor points to it. In the middle, both neighbours are linked.
            if (index == 0)
            {
                if (Count > 1)
                {
                    folder.UpdateAspect[PdfNames.Next] = Items[1].UpdateAspect;
                }

                parentFolder.UpdateAspect[PdfNames.Child] = folder.UpdateAspect;
                return;
            }

            if (index == Count - 1)
            {
                folder.UpdateAspect[PdfNames.Next] = null;
                if (Count > 1)
                {
                    Items[index - 1].UpdateAspect[PdfNames.Next] = folder.UpdateAspect;
                }
            }
            else
            {
                Items[index - 1].UpdateAspect[PdfNames.Next] = folder.UpdateAspect;
                folder.UpdateAspect[PdfNames.Next] = Items[index + 1].UpdateAspect;
            }
        }

        /// <summary>
        /// Walks the chain from /Child and returns the dictionary just before folderDictionary, or
        /// null when folderDictionary is first. If folderDictionary is not in the chain, the last
        /// dictionary in the chain is returned.
        /// </summary>
        private PdfCosDictionary FindPreviousSibling(PdfCosDictionary folderDictionary)
        {
            PdfCosDictionary d = null;
            PdfCosDictionary d2 = parentFolder.UpdateAspect[PdfNames.Child] as PdfCosDictionary;
            while (d2 != null && d2 != folderDictionary)
            {
                d = d2;
                d2 = d2[PdfNames.Next] as PdfCosDictionary;
            }

            return d;
        }
    }
}
