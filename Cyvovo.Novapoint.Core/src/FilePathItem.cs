/*
 * Holds an id, a file or folder path and a folder flag, and compares such items ignoring case. The
 * path is stored as assigned and run through FilePathHelper.TranslatePath on every read, so
 * copying, equality and hashing all see the translated form rather than the stored one.
 */
using System;
using System.Text;

namespace Cyvovo.Novapoint.Core
{
    /// <summary>
    /// An item holding an id and the path to a file or folder
    /// </summary>
    public class FilePathItem
    {
        #region Private Members

        /// <summary>
        /// Raw path as assigned; translation happens only in the getter.
        /// </summary>
        private string m_Filepath;

        #endregion Private Members

        #region Constructors

        /// <summary>
        /// Default item: empty id and path, marked as a folder.
        /// </summary>
        public FilePathItem() : this(string.Empty, string.Empty, true)
        { }

        public FilePathItem(string name, string path, bool isFolder)
        {
            Id = name;
            Filepath = path;
            IsFolder = isFolder;
        }

        /// <summary>
        /// Reads through the Filepath getter, so the copy stores the original's already translated
        /// path.
        /// </summary>
        public FilePathItem(FilePathItem original)
            : this(original.Id, original.Filepath, original.IsFolder)
        { }

        #endregion Constructors

        #region Public Properties

        public string Id { get; set; }

        /// <summary>
        /// The entire filepath
        /// </summary>
        public string Filepath
        {
            get
            {
                return FilePathHelper.TranslatePath(m_Filepath);
            }
            set
            {
                m_Filepath = value;
            }
        }

        /// <summary>
        /// Bool that tells whether or not the Filepath reffers to a folder
        /// </summary>
        public bool IsFolder { get; set; }

        #endregion Public Properties

        #region Public methods

        /// <summary>
        /// Hides object.Equals(object, object). Returns false unless both arguments are non-null
        /// FilePathItems, so two nulls compare unequal.
        /// </summary>
        public static new bool Equals(object obj1, object obj2)
        {
            if (obj1 != null && obj2 != null)
            {
                if (obj1 is FilePathItem && obj2 is FilePathItem)
                {
                    FilePathItem aFilePathItem1 = obj1 as FilePathItem;
                    FilePathItem aFilePathItem2 = obj2 as FilePathItem;
                    return (((aFilePathItem1.Filepath.Equals(aFilePathItem2.Filepath, StringComparison.OrdinalIgnoreCase) && aFilePathItem1.Id.Equals(aFilePathItem2.Id, StringComparison.OrdinalIgnoreCase) && aFilePathItem1.IsFolder.Equals(aFilePathItem2.IsFolder))));
                }
            }
            return false;
        }


        public override bool Equals(object obj)
        {
            if (obj is FilePathItem)
            {
                // Routes to the typed overload below rather than recursing into this one.
                return Equals(obj as FilePathItem);
            }
            else
                return base.Equals(obj);
        }

        public bool Equals(FilePathItem other)
        {
            // If other, either path or other's id is null, this falls back to object's reference
            // equality.
            if ((other != null) && other.Filepath!=null && other.Id!=null && Filepath!=null)
            {
                return ((Filepath.Equals(other.Filepath, StringComparison.OrdinalIgnoreCase) && Id.Equals(other.Id, StringComparison.OrdinalIgnoreCase) && IsFolder.Equals(other.IsFolder)));
            }
            else
                return base.Equals(other);
        }

        public override int GetHashCode()
        {
            // Hashes id followed by path with the same ignore-case comparer used in Equals, so
            // equal items hash alike; IsFolder is left out, and a null id gives 0.
            if (Id != null)
            { StringBuilder stbHashCode = new StringBuilder(Id); stbHashCode.Append(Filepath); return StringComparer.OrdinalIgnoreCase.GetHashCode(stbHashCode.ToString()); }
            else

                return 0;
        }

        #endregion Public methods
    }
}
