using System;
using System.Collections.Generic;

using Dalratra.IO;
using Dalratra.Net;

/// <summary>
/// Parses the lines of a directory listing into a FtpFileInfoCollection.
/// </summary>
internal class FtpFileInfoListingStream : FtpListingStream
{
	/// <summary>
	/// Holds a parsed entry whose raw line may still be joined with the following indented line
	/// before it is filtered and added.
	/// </summary>
	private FtpFileInfo fInfo;
	private string fRawInfo;
	private readonly FtpFileInfoCollection fResult;
	private readonly FtpListingCommand fCmd;

    /// <summary>
    /// Uses the caller's collection as the result, so parsed entries are added straight into it.
    /// </summary>
    public FtpFileInfoListingStream(FtpFileInfoCollection result, FtpListingCommand cmd) : base(null, null,
        false, null, null, FtpListingCommand.List, null)
    {
        fResult = result;
        fCmd = cmd;
    }


	/// <summary>
	/// Create a new FtpFileInfoListingStream.
	/// </summary>
	/// <param name="ftp">FtpFileSystem to use.</param>
    /// <param name="cond">Searching options.</param>
	/// <param name="includeDirectories">Whether directories are kept when they do not match the condition.</param>
	/// <param name="dir">Current directory.</param>
	/// <param name="searchHandler">Listing event handler.</param>
	/// <param name="cmd">Command.</param>
    public FtpFileInfoListingStream(FtpFileSystem ftp, SearchCondition cond, bool includeDirectories, string dir, FtpListingEventHandler searchHandler, FtpListingCommand cmd) : base(ftp, cond, includeDirectories, dir, searchHandler, cmd, null)
	{
		fResult = new FtpFileInfoCollection();
		fCmd = cmd;
	}

	/// <summary>
	/// Filters the parsed entry and, if accepted, adds it into the result collection.
	/// </summary>
	/// <param name="rawInfo">Raw server response.</param>
	/// <param name="info">FtpFileInfo of file.</param>
    private void FinishParse(string rawInfo, FtpFileInfo info)
    {
        // FilterEntry may reject the entry or replace the raw text and the entry through its ref
        // parameters.
        if (!FilterEntry(ref rawInfo, ref info))
        {
            return;
        }

        if ((info != null))
        {
            FtpFileInfo f = info;
            if ((basePath != null))
            {
                // With a base path the full name is that path joined with the entry name,
                // otherwise the bare name.
                f.FullName = FileSystemPath.Combine(basePath, info.Name);
            }
            else
            {
                f.FullName = info.Name;
            }
            fResult.AddUnlocked(info);
        }

        fRawInfo = null;
        fInfo = null;
    }

    public override void AddEntry(string line)
    {
        // An empty line, such as the one Close passes at the end of the data, still flushes a
        // held entry.
        if (line.Length == 0 && fRawInfo == null)
            return;

        FtpFileInfo info;
        // A line was held back last time: an indented line is tried as its continuation before the
        // held entry is flushed on its own.
        if ((fRawInfo != null))
        {
            if ((line.Length > 0) && (line[0] == ' '))
            {
                // Special case for VMS listings where one entry spans two lines
                string virtualFilename = fRawInfo + line;
                info = FtpListingParser.ParseListing(fileSystem, virtualFilename, FtpListingCommand.List);
                // The joined text is kept only when it parses as a VMS entry, otherwise the held
                // line is finished alone and the current line is parsed fresh.
                if ((info != null) && info.System == FtpFileOs.Vms)
                {
                    FinishParse(virtualFilename, info);
                    fInfo = null;
                    fRawInfo = null;
                    return;
                }
            }

            FinishParse(fRawInfo, fInfo);
            fInfo = null;
            fRawInfo = null;
        }

        info = FtpListingParser.ParseListing(fileSystem, line, fCmd);
        if (info == null)
            return;

        // A LIST line of unknown system containing a semicolon after its first character is held,
        // as the next line may continue it.
        if (fCmd == FtpListingCommand.List && info.System == FtpFileOs.Unknown && line.IndexOf(';') > 0)
        {
            fRawInfo = line;
            fInfo = info;
            return;
        }

        FinishParse(line, info);
        fRawInfo = null;
        fInfo = null;
    }

    /// <summary>
    /// Returns the result collection, not a cancellation flag.
    /// </summary>
    public FtpFileInfoCollection GetResult()
    {
        return fResult;
    }
}
