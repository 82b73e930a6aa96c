using System;
using System.IO;
using System.Text.RegularExpressions;

namespace Dalratra.IO
{
    public static class FileSystemPath
    {
        internal static readonly char[] InvalidChars = new char[] { '*', '?' };
        internal static readonly char[] PathSeparators = new char[] { '/', '\\' };
        /// <summary>
        /// Not readonly, unlike the other tables, so it can be replaced at run time and every local
        /// path check picks up the new set.
        /// </summary>
        internal static char[] LocalInvalidChars = Path.GetInvalidPathChars();
        internal static readonly char[] RemoteInvalidChars = new char[] { '\0', '\b', '\x0010', '\x0011', '\x0012', '\x0014', '\x0015', '\x0016', '\x0017', '\x0018', '\x0019' };

        /// <summary>
        /// Transforms mask into a <see cref="Regex"/> object, allowing to check whether a strings matches the pattern.
        /// </summary>
        /// <param name="pattern">String which contains asterisk (*) and question mark (?) as mask characters.</param>
        /// <param name="caseSensitive">A value indicating whether the specified mask is case sensitive.</param>
        /// <returns>A <see cref="Regex"/> object that represents the specified string.</returns>
        public static Regex MaskToRegex(string pattern, bool caseSensitive)
        {
            RegexOptions options = RegexOptions.None;
            if (!caseSensitive)
            {
                options = RegexOptions.IgnoreCase;
            }
            // "*.*" is treated as match-all, so names with no dot, such as "README", also match
            // instead of requiring a dot.
            if (pattern == "*.*")
            {
                pattern = "*";
            }
            // Escaping first keeps regex metacharacters in the mask, like '.' or '+', literal;
            // only the escaped "*" and "?" are then turned back into wildcards. Example: "a?.txt"
            // becomes "^a.\.txt$".
            pattern = Regex.Escape(pattern);
            pattern = pattern.Replace("\\*", ".*").Replace("\\?", ".");
            // Anchored at both ends so the whole name must match; "*.txt" does not match
            // "a.txt.bak".
            return new Regex("^" + pattern + "$", options);
        }

        /// <summary>
        /// Gets a value indicating whether the specified remote path contains either a drive letter (e.g. "C:...") or a universal naming convention (e.g. "\\...").
        /// </summary>
        /// <param name="remotePath">The path to the file or directory.</param>
        /// <returns>true if path contains a root; otherwise, false.</returns>
        public static bool IsPathRooted(string remotePath)
        {
            if (string.IsNullOrEmpty(remotePath))
            {
                return false;
            }
            char ch = remotePath[0];
            // Only a leading separator counts as rooted; a drive letter such as "C:" returns false
            // despite the summary.
            if (ch != '/')
            {
                return (ch == '\\');
            }
            return true;
        }

        /// <summary>
        /// Normalizes path replacing backward slash by forward slash.
        /// </summary>
        /// <param name="remotePath">Path to normalize.</param>
        /// <returns>Normalized version of the path.</returns>
        public static string NormalizePath(string remotePath)
        {
            return NormalizePath(remotePath, '/');
        }

        /// <summary>
        /// Normalizes path using specified directory separator.
        /// </summary>
        /// <param name="remotePath">Path to normalize.</param>
        /// <param name="separator">Directory separator to use for normalization.</param>
        /// <returns>Normalized version of the path.</returns>
        public static string NormalizePath(string remotePath, char separator)
        {
            if (remotePath == null)
            {
                throw new ArgumentNullException("remotePath");
            }
            // Empty input comes back unchanged, while null throws above.
            if (remotePath.Length == 0)
            {
                return remotePath;
            }
            char oldChar;
            if (separator == '/')
            {
                oldChar = '\\';
            }
            else
            {
                oldChar = '/';
            }
            string str = remotePath.Replace(oldChar, separator);
            // Only one pass: each pair of separators collapses to one, so "a////b" becomes "a//b",
            // not "a/b".
            return str.Replace(separator + "" + separator, separator.ToString());
        }
        /// <summary>
        /// Combines path components into one storing them in a <see cref="string"/> object using specified path separator.
        /// </summary>
        /// <param name="path1">First path component.</param>
        /// <param name="path2">Second path component.</param>
        /// <param name="separator">Path directory separator to use for concatenation and normalization of the path.</param>
        /// <returns>Concatenated path.</returns>
        public static string Combine(string path1, string path2, char separator)
        {
            if (path1 == null)
            {
                throw new ArgumentNullException("path1");
            }
            if (path2 == null)
            {
                throw new ArgumentNullException("path2");
            }
            // A blank path1 returns path2 untouched, including any leading separator, and no
            // normalization is done on either branch.
            if (path1.Trim().Length == 0)
            {
                return path2;
            }
            if (path2.Trim().Length == 0)
            {
                return path1;
            }
            // Both strings are non-blank here, so indexing the first and last characters cannot go
            // out of range.
            int length = path1.Length;
            char path2First = path2[0];
            char path1Last = path1[length - 1];
            bool path2Rooted = (path2First == '/') || (path2First == '\\');
            if ((path1Last == '/') || (path1Last == '\\'))
            {
                if (path2Rooted)
                {
                    // Exactly one of the two adjoining separators is dropped: "a/" plus "/b" gives
                    // "a/b".
                    return (path1 + path2.Substring(1));
                }
                return (path1 + path2);
            }
            // A trailing '.' is treated as a current-directory mark only when alone or right after
            // a separator; "file." falls through to a normal join.
            if (path1Last == '.')
            {
                if (length == 1)
                {
                    // path1 denotes the current directory only.
                    if (path2Rooted)
                    {
                        return path2.Substring(1);
                    }
                    return path2;
                }
                char path1BeforeLast = path1[length - 2];
                if ((path1BeforeLast == '/') || (path1BeforeLast == '\\'))
                {
                    // path1 ends with a current directory mark which is dropped.
                    if (path2Rooted)
                    {
                        return (path1.Substring(0, length - 1) + path2.Substring(1));
                    }
                    return (path1.Substring(0, length - 1) + path2);
                }
                if (path2Rooted)
                {
                    // Here path1 ends in a dot that is part of a name, so a rooted path2 is
                    // appended as is: "a." plus "/b" gives "a./b".
                    return (path1 + path2);
                }
                return (path1 + separator + path2);
            }
            if (path2Rooted)
            {
                // A path2 that is just a separator adds nothing, so path1 is returned without a
                // trailing separator.
                if (path2.Length == 1)
                {
                    return path1;
                }
                return (path1 + path2);
            }
            // The separator parameter is used only when one is inserted here; existing separators
            // in either input are never converted.
            return (path1 + separator + path2);
        }

        /// <summary>
        /// Combines path components into one storing them in a <see cref="string"/> object using the forward slash as path separator.
        /// </summary>
        /// <param name="path1">First path component.</param>
        /// <param name="path2">Second path component.</param>
        /// <returns>Concatenated path.</returns>
        public static string Combine(string path1, string path2)
        {
            return Combine(path1, path2, '/');
        }

        /// <summary>
        /// Encloses path with quotes if it contains space character(s).
        /// </summary>
        /// <param name="remotePath">Path to enclose.</param>
        /// <returns>Path enclosed with quotes if it contain space character(s).</returns>
        public static string EncloseWithQuotes(string remotePath)
        {
            // A path that already starts with a quote is left alone; throws on null, and on empty
            // input the Contains test fails first so no index error occurs.
            if (remotePath.Contains(" ") && (remotePath[0] != '"'))
            {
                remotePath = '"' + remotePath + '"';
            }
            return remotePath;
        }

        /// <summary>
        /// Validates a local path. Throws an exception if the path is invalid (<c>null</c> or invalid string or empty string is not allowed).
        /// </summary>
        /// <param name="path">A path to validate.</param>
        /// <param name="paramName">Parameter name.</param>
        public static void ValidateLocalPath(string path, string paramName)
        {
            if (path == null)
            {
                throw new ArgumentNullException(paramName, "Path cannot be null.");
            }
            // The character check comes before the blank check, so a path of invalid
            // whitespace-like characters reports illegal characters rather than empty.
            if (path.IndexOfAny(LocalInvalidChars) >= 0)
            {
                throw new ArgumentException("Illegal characters in path.", paramName);
            }
            if (path.Trim().Length == 0)
            {
                throw new ArgumentException("Path cannot be empty.", paramName);
            }
        }

        /// <summary>
        /// Validates a local path. Throws an exception if the path is invalid (<c>null</c> or invalid string is not allowed).
        /// </summary>
        /// <param name="path">A path to validate.</param>
        /// <param name="paramName">Parameter name.</param>
        public static void ValidateLocalPathCanBeEmpty(string path, string paramName)
        {
            if (path == null)
            {
                throw new ArgumentNullException(paramName, "Path cannot be null.");
            }
            if (path.IndexOfAny(LocalInvalidChars) >= 0)
            {
                throw new ArgumentException("Illegal characters in path.", paramName);
            }
        }

        /// <summary>
        /// Validates a remote path. Throws an exception if the path is invalid (<c>null</c> or invalid string or empty string is not allowed).
        /// </summary>
        /// <param name="path">A path to validate.</param>
        /// <param name="paramName">Parameter name.</param>
        public static void ValidateRemotePath(string path, string paramName)
        {
            if (path == null)
            {
                throw new ArgumentNullException(paramName, "Path cannot be null.");
            }
            // Remote checks use a fixed table instead of the platform's local list, so remote
            // paths are judged the same on every host.
            if (path.IndexOfAny(RemoteInvalidChars) >= 0)
            {
                throw new ArgumentException("Illegal characters in path.", paramName);
            }
            if (path.Trim().Length == 0)
            {
                throw new ArgumentException("Path cannot be empty.", paramName);
            }
        }

        /// <summary>
        /// Validates a remote path. Throws an exception if the path is invalid (<c>null</c> or invalid string is not allowed).
        /// </summary>
        /// <param name="path">A path to validate.</param>
        /// <param name="paramName">Parameter name.</param>
        public static void ValidateRemotePathCanBeEmpty(string path, string paramName)
        {
            if (path == null)
            {
                throw new ArgumentNullException(paramName, "Path cannot be null.");
            }
            if (path.IndexOfAny(RemoteInvalidChars) >= 0)
            {
                throw new ArgumentException("Illegal characters in path.", paramName);
            }
        }

        /// <summary>
        /// Returns the directory name of the specified path.
        /// </summary>
        /// <param name="path">The path of a file or directory.</param>
        /// <returns>Directory information for path. Returns String.Empty if path does not contain directory information.</returns>
        public static string GetRemoteDirectoryName(string path)
        {
            ValidateRemotePath(path, "path");
            int index = path.LastIndexOfAny(PathSeparators);
            // A separator at position 0 means the parent is the root, so the root character itself
            // is kept: "/a" gives "/".
            if (index == 0)
            {
                return path.Substring(0, 1);
            }
            // No separator at all: the path is a bare name with no directory part.
            if (index == -1)
            {
                return string.Empty;
            }
            return path.Substring(0, index);
        }

        /// <summary>
        /// Returns the file or directory name of the specified path.
        /// </summary>
        /// <param name="path">The path of a file or directory.</param>
        /// <returns>File or directory name (may contain extension).</returns>
        public static string GetRemoteFileName(string path)
        {
            ValidateRemotePath(path, "path");
            // A trailing separator yields an empty name: "a/b/" gives "".
            int index = path.LastIndexOfAny(PathSeparators);
            if (index == -1)
            {
                return path;
            }
            return path.Substring(index + 1);
        }

        /// <summary>
        /// Determines directory and file or directory name of the specified path.
        /// </summary>
        /// <param name="path">The path of a file or directory.</param>
        /// <param name="directoryName">A string variable to receive directory name. Parameter value can be null.</param>
        /// <param name="fileName">A string variable to receive file name. Parameter value can be null.</param>
        /// <returns>A value indicating whether directory information can be determined.</returns>
        public static bool SplitPath(string path, out string directoryName, out string fileName)
        {
            ValidateRemotePath(path, "path");
            int separatorIndex = path.LastIndexOfAny(PathSeparators);
            // Returns false for a bare name, yet still fills both outputs so callers can use them
            // either way.
            if (separatorIndex == -1)
            {
                directoryName = string.Empty;
                fileName = path;
                return false;
            }
            if (separatorIndex == 0)
            {
                // Same root rule as GetRemoteDirectoryName: "/a" splits into "/" and "a".
                directoryName = path.Substring(0, 1);
            }
            else
            {
                directoryName = path.Substring(0, separatorIndex);
            }
            fileName = path.Substring(separatorIndex + 1);
            return true;
        }
    }
}
