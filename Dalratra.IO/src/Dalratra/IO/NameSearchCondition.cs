/*
 * Filters files by name against one or more wildcard masks, on top of the file-type condition held
 * by the base class. The constructor trims the end of the mask string and rejects it if it is
 * empty or contains a directory separator. A leading ':' is stripped and sets ignoreCase to false.
 * The rest is split on ';', '|' or ','. Matches returns true as soon as any mask matches the file
 * name.
 */
using System;
using System.IO;
using System.Text;

namespace Dalratra.IO {
    public class NameSearchCondition : SearchCondition {
        bool ignoreCase;
        string[] fileMasks;
        public NameSearchCondition(string fileMasks) : this(fileMasks, true) { }
        public override string ToString() { 
            StringBuilder sb = new StringBuilder();
            foreach(string fileMask in fileMasks) {
                sb.Append(fileMask + "|");
            }
            // Drops the '|' appended after the last mask, so masks "*.cs" and "*.txt" print as
            // "*.cs|*.txt".
            if(sb.Length > 0)
                sb.Length -= 1;
            return string.Format("FileMasks: {0}, FileType: {1}", sb, FileTypes);
        }
        
        /// <summary>
        /// The body runs after the chained constructor; a leading ':' keeps the match
        /// case-sensitive whatever this argument says.
        /// </summary>
        public NameSearchCondition(string fileMasks, bool ignoreCase) : this(fileMasks, SearchConditionFileTypes.Any) { this.ignoreCase = this.ignoreCase && ignoreCase; }
        public NameSearchCondition(string fileMasks, SearchConditionFileTypes fileTypes) : base(fileTypes) {
            if(fileMasks != null) {
                // Only the end is trimmed, so leading spaces stay part of the first mask.
                fileMasks = fileMasks.TrimEnd();
                if(fileMasks.Length == 0) throw new ArgumentException("The fileMasks is an empty string, or contains only whitespace.", "fileMasks");
                if(fileMasks.IndexOf(Path.DirectorySeparatorChar) != -1) throw new ArgumentException("The fileMasks contains a path.", "fileMasks");
                if(fileMasks.StartsWith(":")) {
                    ignoreCase = false;
                    fileMasks = fileMasks.Remove(0, 1);
                }
                else
                    ignoreCase = true;
            }
            else throw new ArgumentNullException("fileMasks");
            // Empty entries survive the split: "*.cs;" yields "*.cs" and "".
            this.fileMasks = fileMasks.Split(new char[] { ';', '|', ',' });
        }
        public override bool Matches(IFileInfo file) {
            if(file == null) throw new ArgumentNullException("file");
            foreach(string fileMask in this.fileMasks) {
                // A new regex is built for each mask on every call, and it receives the inverse of
                // ignoreCase.
                if(FileSystemPath.MaskToRegex(fileMask, !ignoreCase).IsMatch(file.Name)) {
                    return true;
                }
            }
            return false;
        }
        public bool IgnoreCase { get { return this.ignoreCase; } set { this.ignoreCase = value; } }
        public string[] FileMasks { get { return this.fileMasks; } set { this.fileMasks = value; } }
    }
}
