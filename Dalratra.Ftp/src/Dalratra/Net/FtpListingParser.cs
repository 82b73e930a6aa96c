/*
 * Turns one line of an FTP directory listing into an FtpFileInfo, or null when the line cannot be
 * read. MLSD lines go straight to the fact parser. Any other line is tried against a fixed chain
 * of format parsers (EPLF, Unix, VMS, DOS, IBM 4690, z/OS, then name-only), and the first non-null
 * result wins. The parsers share a whitespace tokenizer that moves a cursor and sets it to -1 at
 * the end, integer helpers that return -1 on bad input, and a month lookup table. The only shared
 * state is that table, which the static constructor fills once.
 */
using System;
using System.Globalization;

namespace Dalratra.Net
{
  internal sealed class FtpListingParser
  {
    /// <summary>
    /// Holds five blocks of twelve month abbreviations in different languages. Slot i stands for
    /// month i % 12 + 1, and slots left unset stay null, so they never match.
    /// </summary>
    private static readonly string[] MonthNames = new string[60];

    static FtpListingParser()
    {
      // Each abbreviation's slot fixes its month number. For example, "okt" at slot 21 gives 21 %
      // 12 + 1 = 10.
      FtpListingParser.MonthNames[0] = "jan";
      FtpListingParser.MonthNames[1] = "feb";
      FtpListingParser.MonthNames[2] = "mar";
      FtpListingParser.MonthNames[3] = "apr";
      FtpListingParser.MonthNames[4] = "may";
      FtpListingParser.MonthNames[5] = "jun";
      FtpListingParser.MonthNames[6] = "jul";
      FtpListingParser.MonthNames[7] = "aug";
      FtpListingParser.MonthNames[8] = "sep";
      FtpListingParser.MonthNames[9] = "oct";
      FtpListingParser.MonthNames[10] = "nov";
      FtpListingParser.MonthNames[11] = "dec";
      FtpListingParser.MonthNames[12] = "gen";
      FtpListingParser.MonthNames[13] = "fév";
      FtpListingParser.MonthNames[14] = "mär";
      FtpListingParser.MonthNames[15] = "avr";
      FtpListingParser.MonthNames[16] = "mai";
      FtpListingParser.MonthNames[17] = "jui";
      FtpListingParser.MonthNames[18] = "jui";
      FtpListingParser.MonthNames[19] = "aou";
      FtpListingParser.MonthNames[20] = "set";
      FtpListingParser.MonthNames[21] = "okt";
      FtpListingParser.MonthNames[23] = "déc";
      FtpListingParser.MonthNames[24] = "jän";
      FtpListingParser.MonthNames[25] = "fev";
      FtpListingParser.MonthNames[26] = "maa";
      FtpListingParser.MonthNames[27] = "abr";
      FtpListingParser.MonthNames[28] = "maj";
      FtpListingParser.MonthNames[29] = "giu";
      FtpListingParser.MonthNames[30] = "lug";
      FtpListingParser.MonthNames[31] = "ago";
      FtpListingParser.MonthNames[33] = "out";
      FtpListingParser.MonthNames[35] = "dez";
      FtpListingParser.MonthNames[36] = "ene";
      FtpListingParser.MonthNames[40] = "mag";
      FtpListingParser.MonthNames[43] = "ago";
      FtpListingParser.MonthNames[45] = "ott";
      FtpListingParser.MonthNames[47] = "dic";
      FtpListingParser.MonthNames[52] = "mei";
      FtpListingParser.MonthNames[55] = "ag";
      FtpListingParser.MonthNames[59] = "des";
    }

    private static FtpFileInfo CreateFileInfo(
      FtpFileSystem fileSystem,
      string line,
      FtpFileOs os,
      string name,
      long size,
      FtpFileType type,
      DateTime modified,
      string symlinkTarget,
      string permissions,
      string group,
      string owner)
    {
      // An empty name means the format parser found nothing usable, so the line is dropped.
      if (string.IsNullOrEmpty(name))
        return null;
      // Parsers pass ParseLong's -1 "not a number" result straight through as the size, and this
      // clamps it to 0.
      if (size < 0L)
        size = 0L;
      return new FtpFileInfo(fileSystem, line, os, "!", name, size, type, modified, symlinkTarget, group, owner, permissions);
    }

    /// <summary>
    /// Returns -1 for null, for any character that is not a digit (so signs and spaces fail), and
    /// when int.Parse throws. An empty string passes the digit loop, but int.Parse throws on it, so
    /// it also gives -1.
    /// </summary>
    private static int ParseInt(string value)
    {
      if (value == null)
        return -1;
      for (int index = 0; index < value.Length; ++index)
      {
        if (!char.IsDigit(value[index]))
          return -1;
      }
      try
      {
        return int.Parse(value);
      }
      catch
      {
        return -1;
      }
    }

    /// <summary>
    /// Same contract as ParseInt but for 64-bit values. Callers use the -1 result to tell a size
    /// column from a non-numeric column.
    /// </summary>
    private static long ParseLong(string value)
    {
      if (value == null)
        return -1;
      for (int index = 0; index < value.Length; ++index)
      {
        if (!char.IsDigit(value[index]))
          return -1;
      }
      try
      {
        return long.Parse(value);
      }
      catch
      {
        return -1;
      }
    }

    /// <summary>
    /// Lowercases a three-letter token and returns the month (1 to 12) of the first table slot that
    /// holds it, or 0 when nothing matches. A result of 0 is how ParseUnixLine tells that a token
    /// is not a month.
    /// </summary>
    private static int ParseMonth(string value)
    {
      if (value.Length != 3)
        return 0;
      value = value.ToLower();
      for (int index = 0; index < FtpListingParser.MonthNames.Length; ++index)
      {
        if (value == FtpListingParser.MonthNames[index])
          return index % 12 + 1;
      }
      return 0;
    }

    /// <summary>
    /// Skips spaces and tabs, returns the next run of other characters, and leaves index on the
    /// separator just after it. At the end of the line, index becomes -1 and null is returned, and
    /// any later call with -1 also returns null. Callers read "the rest of the line" as
    /// Substring(index + 1).
    /// </summary>
    private static string NextToken(string line, ref int index)
    {
      if (index < 0 || index > line.Length)
      {
        index = -1;
        return null;
      }
      while (index < line.Length && (line[index] == ' ' || line[index] == '\t'))
        ++index;
      if (index == line.Length)
      {
        index = -1;
        return null;
      }
      int start = index;
      while (index < line.Length && line[index] != ' ' && line[index] != '\t')
        ++index;
      return line.Substring(start, index - start);
    }

    /// <summary>
    /// Reads only the MLSD "type" fact. It returns null for the current and parent directory
    /// entries ("cdir" and "pdir"), for "." and "..", and for lines with no type fact. Any "os.*"
    /// type is reported as "file".
    /// </summary>
    internal static string ParseFactType(string line)
    {
      string name;
      string facts = FtpListingParser.SplitFacts(line, out name);
      if (facts == null)
        return null;
      int start = 0;
      // Walks "fact=value;" pairs. When the last pair has no ';', end becomes facts.Length and
      // start moves past the end, which ends the loop.
      while (start < facts.Length)
      {
        int equals = facts.IndexOf('=', start);
        if (equals < 0)
          return null;
        int end = facts.IndexOf(';', equals);
        if (end < 0)
          end = facts.Length;
        string fact = facts.Substring(start, equals - start).ToLower(CultureInfo.InvariantCulture);
        string value = facts.Substring(equals + 1, end - equals - 1);
        start = end + 1;
        if (fact == "type")
        {
          string type = value.ToLower(CultureInfo.InvariantCulture).Trim();
          if (type == "pdir" || type == "cdir")
            return null;
          if (type.StartsWith("os."))
            return "file";
          return type;
        }
      }
      return null;
    }

    /// <summary>
    /// Picks a year for a listing that shows only month and day. It starts from last year and moves
    /// to the current year when that date would be 350 or more days ago. So a date ten days after
    /// today's month and day becomes this year, while one a month later stays last year. An invalid
    /// date, such as 29 February in a non-leap year, falls back to the current year.
    /// </summary>
    private static int GetYear(int month, int day)
    {
      int year;
      try
      {
        DateTime now = DateTime.Now;
        year = now.Year - 1;
        if ((DateTime.Now - new DateTime(year, month, day)).TotalDays >= 350.0)
          ++year;
      }
      catch
      {
        DateTime now = DateTime.Now;
        year = now.Year;
      }
      return year;
    }

    private static FtpFileInfo ParseDosLine(FtpFileSystem fileSystem, string line)
    {
      int index = 0;
      string token = FtpListingParser.NextToken(line, ref index);
      if (token == null)
        return null;
      // Expects a month-day-year date split by dashes. A two-digit year below 50 becomes 20xx and
      // 50 to 99 becomes 19xx, so "21" gives 2021 and "85" gives 1985.
      string[] dateParts = token.Split('-');
      if (dateParts.Length != 3)
        return null;
      int month = FtpListingParser.ParseInt(dateParts[0]);
      int day = FtpListingParser.ParseInt(dateParts[1]);
      int year = FtpListingParser.ParseInt(dateParts[2]);
      if (year < 50)
        year += 2000;
      else if (year < 100)
        year += 1900;
      token = FtpListingParser.NextToken(line, ref index);
      if (token == null)
        return null;
      bool isPm = false;
      bool isAmPm = token.EndsWith("M");
      if (isAmPm)
      {
        isPm = token.EndsWith("PM");
        token = token.Substring(0, token.Length - 2);
      }
      // Adding ":00" makes a "HH:mm" time split into three parts with zero seconds, while
      // "HH:mm:ss" gives four parts whose third part is the seconds. Any other shape is rejected.
      string[] timeParts = (token + ":00").Split(':');
      if (timeParts.Length < 3 || timeParts.Length > 4)
        return null;
      int hour = FtpListingParser.ParseInt(timeParts[0]);
      int minute = FtpListingParser.ParseInt(timeParts[1]);
      int second = FtpListingParser.ParseInt(timeParts[2]);
      // Converts 12-hour time: 12AM becomes 0, 12PM becomes 12, and 3PM becomes 15. A 24-hour
      // time is kept as it is.
      if (hour == 12 && isAmPm)
        hour = 0;
      if (isPm)
        hour += 12;
      token = FtpListingParser.NextToken(line, ref index);
      if (token == null)
        return null;
      long size = FtpListingParser.ParseLong(token);
      FtpFileType type;
      string name;
      // A size column that is not a number (such as a directory marker) marks a directory. Here
      // the name is taken to start 10 characters after the end of that token, past the padding of
      // that column.
      if (size < 0L)
      {
        size = 0L;
        type = FtpFileType.Directory;
        name = line.Substring(index + 10);
      }
      else
      {
        type = FtpFileType.File;
        name = line.Substring(index + 1);
      }
      DateTime modified;
      try
      {
        // An out-of-range date or time, including a -1 from a failed ParseInt, falls back to the
        // current time instead of rejecting the line.
        modified = new DateTime(year, month, day, hour, minute, second);
      }
      catch
      {
        modified = DateTime.Now;
      }
      return FtpListingParser.CreateFileInfo(fileSystem, line, FtpFileOs.Dos, name, size, type, modified, null, null, null, null);
    }

    /// <summary>
    /// Reads lines of the form "+fact,fact,...\tname". The first character of each comma-ended fact
    /// picks its meaning. A line with no tab returns null, so the next format in the chain can try
    /// it.
    /// </summary>
    private static FtpFileInfo ParseEplfLine(FtpFileSystem fileSystem, string line)
    {
      if (line[0] != '+')
        return null;
      FtpFileType type = FtpFileType.File;
      long size = 0L;
      DateTime modified = DateTime.Now;
      int factStart = 1;
      for (int index = 1; index < line.Length; ++index)
      {
        if (line[index] == '\t')
        {
          string name = line.Substring(index + 1, line.Length - index - 1);
          return FtpListingParser.CreateFileInfo(fileSystem, line, FtpFileOs.EpLf, name, size, type, modified, null, null, null, null);
        }
        if (line[index] != ',')
          continue;
        // Facts are only handled at a comma, so text between the last comma and the tab is
        // ignored. Unknown fact letters are skipped.
        switch (line[factStart])
        {
          case '/':
            type = FtpFileType.Directory;
            break;
          case 'm':
            try
            {
              // Shifts the parsed seconds by a fixed offset and scales them by ten million to get
              // DateTime ticks, then converts to local time. A bad number leaves the modified time
              // as the current time.
              long ticks = (long.Parse(line.Substring(factStart + 1, index - factStart - 1)) + 62135596800L) * 10000000L;
              modified = new DateTime(ticks).ToLocalTime();
            }
            catch
            {
            }
            break;
          case 'r':
            type = FtpFileType.File;
            break;
          case 's':
            size = FtpListingParser.ParseLong(line.Substring(factStart + 1, index - factStart - 1));
            break;
        }
        factStart = index + 1;
      }
      return null;
    }

    /// <summary>
    /// Reads lines that start with a numeric size, then skip tokens until a 10-character token of
    /// three dash-separated parts, which is taken as the date. A "DIR" token anywhere before the
    /// date marks a directory. The date, time and name are read as in the DOS parser.
    /// </summary>
    private static FtpFileInfo ParseIbm4690Line(FtpFileSystem fileSystem, string line)
    {
      int index = 0;
      string token = FtpListingParser.NextToken(line, ref index);
      if (token == null)
        return null;
      long size = FtpListingParser.ParseLong(token);
      if (size < 0L)
        return null;
      FtpFileType type = FtpFileType.File;
      token = FtpListingParser.NextToken(line, ref index);
      string[] dateParts = (string[]) null;
      // The check uses the current token before the next one is read, so the token right after the
      // size is tested for "DIR" too.
      while (true)
      {
        if (token == "DIR")
          type = FtpFileType.Directory;
        token = FtpListingParser.NextToken(line, ref index);
        if (token == null)
          return null;
        if (token.Length == 10)
        {
          dateParts = token.Split('-');
          if (dateParts.Length == 3)
            break;
        }
      }
      int month = FtpListingParser.ParseInt(dateParts[0]);
      int day = FtpListingParser.ParseInt(dateParts[1]);
      int year = FtpListingParser.ParseInt(dateParts[2]);
      if (year < 50)
        year += 2000;
      else if (year < 100)
        year += 1900;
      token = FtpListingParser.NextToken(line, ref index);
      if (token == null)
        return null;
      string[] timeParts = (token + ":00").Split(':');
      if (timeParts.Length < 3 || timeParts.Length > 4)
        return null;
      int hour = FtpListingParser.ParseInt(timeParts[0]);
      int minute = FtpListingParser.ParseInt(timeParts[1]);
      int second = FtpListingParser.ParseInt(timeParts[2]);
      DateTime modified;
      try
      {
        modified = new DateTime(year, month, day, hour, minute, second);
      }
      catch
      {
        modified = DateTime.Now;
      }
      // The name is everything after the time token, with surrounding whitespace trimmed.
      string name = line.Substring(index + 1).Trim();
      return FtpListingParser.CreateFileInfo(fileSystem, line, FtpFileOs.Ibm4690, name, size, type, modified, null, null, null, null);
    }

    /// <summary>
    /// The order of the chain matters, because the looser parsers would accept lines meant for the
    /// stricter ones. ParseNameOnlyLine is the last resort and takes any line with none of its
    /// excluded characters. The length check ensures line[0] exists for the EPLF and Unix checks.
    /// </summary>
    public static FtpFileInfo ParseListing(FtpFileSystem fileSystem, string line, FtpListingCommand command)
    {
      if (line == null)
        return null;
      if (command == FtpListingCommand.Mlsd)
        return FtpListingParser.ParseMlsdEntry(fileSystem, line);
      if (line.Length < 2)
        return null;
      FtpFileInfo fileInfo = FtpListingParser.ParseEplfLine(fileSystem, line);
      if (fileInfo != null)
        return fileInfo;
      fileInfo = FtpListingParser.ParseUnixLine(fileSystem, line);
      if (fileInfo != null)
        return fileInfo;
      fileInfo = FtpListingParser.ParseVmsLine(fileSystem, line);
      if (fileInfo != null)
        return fileInfo;
      fileInfo = FtpListingParser.ParseDosLine(fileSystem, line);
      if (fileInfo != null)
        return fileInfo;
      fileInfo = FtpListingParser.ParseIbm4690Line(fileSystem, line);
      if (fileInfo != null)
        return fileInfo;
      fileInfo = FtpListingParser.ParseZosLine(fileSystem, line);
      if (fileInfo != null)
        return fileInfo;
      fileInfo = FtpListingParser.ParseNameOnlyLine(fileSystem, line);
      return fileInfo != null ? fileInfo : null;
    }

    /// <summary>
    /// Splits an MLSD line at its first "; " into facts and name, so a name may contain spaces. For
    /// example, "type=file;size=12; a b.txt" gives the facts "type=file;size=12" and the name "a
    /// b.txt". Without "; ", it splits at the first space and appends ';' so the fact loop still
    /// finds a terminator. It returns null when there is no separator, or when the name is "." or
    /// "..".
    /// </summary>
    private static string SplitFacts(string line, out string name)
    {
      name = null;
      string facts;
      int length = line.IndexOf("; ");
      if (length != -1)
      {
        facts = line.Substring(0, length);
        name = line.Substring(length + 2, line.Length - length - 2);
      }
      else
      {
        length = line.IndexOf(' ');
        if (length == -1)
          return null;
        facts = line.Substring(0, length) + ";";
        name = line.Substring(length + 1, line.Length - length - 1);
      }
      if (name == "." || name == "..")
        return null;
      return facts;
    }

    /// <summary>
    /// Builds an entry from the size, type and modify facts and ignores all others. Any type other
    /// than "file" or "dir" (including cdir, pdir and os.*) rejects the entry. A fact without '='
    /// also rejects it.
    /// </summary>
    internal static FtpFileInfo ParseMlsdEntry(FtpFileSystem fileSystem, string line)
    {
      string name;
      string facts = FtpListingParser.SplitFacts(line, out name);
      if (facts == null)
        return null;
      long size = 0L;
      FtpFileType type = FtpFileType.File;
      DateTime modified = DateTime.Now;
      int start = 0;
      while (start < facts.Length)
      {
        int equals = facts.IndexOf('=', start);
        if (equals < 0)
          return null;
        int end = facts.IndexOf(';', equals);
        if (end < 0)
          end = facts.Length;
        string fact = facts.Substring(start, equals - start).ToLower(CultureInfo.InvariantCulture);
        string value = facts.Substring(equals + 1, end - equals - 1);
        start = end + 1;
        switch (fact)
        {
          case "size":
            size = FtpListingParser.ParseLong(value);
            break;
          case "type":
            string lower = value.ToLower(CultureInfo.InvariantCulture);
            if (lower == "file")
              type = FtpFileType.File;
            else if (lower == "dir")
              type = FtpFileType.Directory;
            else
              return null;
            break;
          case "modify":
            try
            {
              // Only the exact 14-digit form parses. A value with fractional seconds throws
              // FormatException and the current time is used. ParseExact returns an unspecified
              // kind, which ToLocalTime treats as UTC.
              modified = DateTime.ParseExact(value, "yyyyMMddHHmmss", (IFormatProvider) CultureInfo.InvariantCulture).ToLocalTime();
            }
            catch (FormatException)
            {
              modified = DateTime.Now;
            }
            break;
        }
      }
      return FtpListingParser.CreateFileInfo(fileSystem, line, FtpFileOs.Mlsd, name, size, type, modified, null, null, null, null);
    }

    private static FtpFileInfo ParseNameOnlyLine(FtpFileSystem fileSystem, string line)
    {
      // A line containing any of these characters is assumed to belong to some structured format,
      // so it is not taken as a bare file name.
      if (line.IndexOfAny(new char[7]
      {
        ' ',
        '$',
        ':',
        '[',
        ']',
        '<',
        '>'
      }) >= 0)
        return null;
      return FtpListingParser.CreateFileInfo(fileSystem, line, FtpFileOs.Unknown, line, 0L, FtpFileType.File, DateTime.Now, null, null, null, null);
    }

    private static FtpFileInfo ParseUnixLine(FtpFileSystem fileSystem, string line)
    {
      // The first character must be a Unix file-type letter or '-'. This rejects most other
      // formats early.
      if ("-bcdlpsI".IndexOf(line[0]) < 0)
        return null;
      int escape;
      // Strips terminal colour sequences of the form ESC [ ... m before tokenizing. A sequence
      // with no closing 'm' rejects the line.
      while ((escape = line.IndexOf("" + '\x001B' + '[')) >= 0)
      {
        int end = line.IndexOf('m', escape);
        if (end < 0)
          return null;
        line = line.Substring(0, escape) + line.Substring(end + 1);
      }
      int index = 0;
      int year = 0;
      int hour = 0;
      int minute = 0;
      string owner = null;
      string group = null;
      FtpFileType type;
      char kind = line[0];
      if (kind == 'd')
        type = FtpFileType.Directory;
      else if (kind == 'l')
        type = FtpFileType.Symlink;
      else
        type = FtpFileType.File;
      string permissions = FtpListingParser.NextToken(line, ref index);
      if (permissions == null)
        return null;
      string token = FtpListingParser.NextToken(line, ref index);
      if (token == null)
        return null;
      string field1 = null;
      string field2 = null;
      string field3 = null;
      string field4 = null;
      // After the permissions comes the link count, or the word "folder" followed by one more
      // token that is skipped. Otherwise the count and the next token seed the last two slots of a
      // four-token window.
      if (token == "folder")
      {
        if (FtpListingParser.NextToken(line, ref index) == null)
          return null;
      }
      else
      {
        field3 = token;
        field4 = FtpListingParser.NextToken(line, ref index);
      }
      int month = 0;
      // Every non-month token before the month shifts into field1 to field4, so field4 ends up
      // holding the token just before the month. For "-rw-r--r-- 1 own grp 1234 Jan 15 10:30
      // a.txt", the loop stops at "Jan" with field1 to field4 holding 1, own, grp, 1234.
      while (true)
      {
        token = FtpListingParser.NextToken(line, ref index);
        if (token == null)
          return null;
        month = FtpListingParser.ParseMonth(token);
        if (month != 0)
          break;
        field1 = field2;
        field2 = field3;
        field3 = field4;
        field4 = token;
      }
      token = FtpListingParser.NextToken(line, ref index);
      if (token == null)
        return null;
      int day;
      // A token after the month that is longer than two characters is the time or year, which
      // means the day came before the month and sits in field4. Otherwise this token is the day
      // and the window shifts once more. In the example, that leaves own, grp, 1234 and null.
      if (token.Length > 2)
      {
        day = FtpListingParser.ParseInt(field4);
      }
      else
      {
        day = FtpListingParser.ParseInt(token);
        token = FtpListingParser.NextToken(line, ref index);
        if (token == null)
          return null;
        field1 = field2;
        field2 = field3;
        field3 = field4;
        field4 = null;
      }
      long size;
      long thirdValue = FtpListingParser.ParseLong(field3);
      long fourthValue = FtpListingParser.ParseLong(field4);
      // When field3 is numeric, it is the size, and field1 and field2 are owner and group. A size
      // slot preceded by a token ending in ',' is treated as a "major, minor" pair, and its size
      // is reported as 0.
      if (thirdValue >= 0L)
      {
        owner = field1;
        group = field2;
        size = field2 != null && field2.EndsWith(",") ? 0L : thirdValue;
      }
      else if (fourthValue < 0L)
        size = 0L;
      else
        size = field3 != null && field3.EndsWith(",") ? 0L : fourthValue;
      if (day <= 0)
        return null;
      // "H:mm" or "HH:mm" gives the time and leaves the year to GetYear. A token of four or more
      // characters that is not a time is read as the year, and anything shorter rejects the line.
      if (token.Length == 4 && token[1] == ':')
      {
        hour = FtpListingParser.ParseInt(token.Substring(0, 1));
        minute = FtpListingParser.ParseInt(token.Substring(2, 2));
      }
      else if (token.Length == 5 && token[2] == ':')
      {
        hour = FtpListingParser.ParseInt(token.Substring(0, 2));
        minute = FtpListingParser.ParseInt(token.Substring(3, 2));
      }
      else if (token.Length < 4)
        return null;
      else
        year = FtpListingParser.ParseInt(token);
      if (year <= 0)
        year = FtpListingParser.GetYear(month, day);
      DateTime modified;
      // If the day does not fit the month, day 1 is tried. If that fails too, the current time is
      // used.
      try
      {
        modified = new DateTime(year, month, day, hour, minute, 0);
      }
      catch
      {
        try
        {
          modified = new DateTime(year, month, 1, hour, minute, 0);
        }
        catch
        {
          modified = DateTime.Now;
        }
      }
      // The name is everything after the single separator following the time or year token, so
      // spaces inside the name are kept. For a symlink, the text after the last " -> " becomes the
      // target.
      string name = line.Substring(index + 1);
      string symlinkTarget = null;
      if (type == FtpFileType.Symlink)
      {
        int arrow = name.LastIndexOf(" -> ");
        if (arrow > 0)
        {
          symlinkTarget = name.Substring(arrow + 4).Trim();
          name = name.Substring(0, arrow);
        }
      }
      if (name.Length == 0 || name == "." || name == "..")
        return null;
      return FtpListingParser.CreateFileInfo(fileSystem, line, FtpFileOs.Unix, name, size, type, modified, symlinkTarget, permissions, group, owner);
    }

    private static FtpFileInfo ParseVmsLine(FtpFileSystem fileSystem, string line)
    {
      int index = 0;
      string token = FtpListingParser.NextToken(line, ref index);
      if (token == null)
        return null;
      // The first token must carry a ';' version suffix, as in "FILE.TXT;1", and the name is the
      // part before it. A ".DIR" suffix marks a directory and is removed.
      int semicolon = token.IndexOf(";");
      if (semicolon < 0)
        return null;
      FtpFileType type = FtpFileType.File;
      string name = token.Substring(0, semicolon);
      if (name.EndsWith(".DIR"))
      {
        type = FtpFileType.Directory;
        name = name.Substring(0, name.Length - 4);
      }
      token = FtpListingParser.NextToken(line, ref index);
      if (token == null)
        return null;
      long size = 0L;
      // A plain number counts 512-byte blocks, so "4" gives 2048. A "used/allocated" pair instead
      // uses the number after the last '/' as the size, without scaling.
      long blocks = FtpListingParser.ParseLong(token);
      if (blocks >= 0L)
      {
        size = blocks * 512L;
      }
      else
      {
        int slash = token.LastIndexOf('/');
        if (slash > 0)
        {
          blocks = FtpListingParser.ParseLong(token.Substring(slash + 1));
          if (blocks > 0L)
            size = blocks;
        }
      }
      // A second column that starts with '%' and yields no size, or a date that is not three dash
      // parts, still produces an entry for the name, marked with the VMS error kind and no size or
      // time.
      if (size == 0L && token[0] == '%')
        return FtpListingParser.CreateFileInfo(fileSystem, line, FtpFileOs.VmsError, name, 0L, type, DateTime.Now, null, null, null, null);
      token = FtpListingParser.NextToken(line, ref index);
      if (token == null)
        return null;
      // Expects a date of the form "dd-MMM-yyyy". The month goes through ParseMonth, which
      // lowercases it.
      string[] dateParts = token.Split('-');
      if (dateParts.Length != 3)
        return FtpListingParser.CreateFileInfo(fileSystem, line, FtpFileOs.VmsError, name, 0L, type, DateTime.Now, null, null, null, null);
      int day = FtpListingParser.ParseInt(dateParts[0]);
      int month = FtpListingParser.ParseMonth(dateParts[1]);
      int year = FtpListingParser.ParseInt(dateParts[2]);
      token = FtpListingParser.NextToken(line, ref index);
      if (token == null)
        return null;
      // Splitting on both ':' and '.' lets "HH:mm:ss.ff" through: with ":00" added it has five
      // parts. Only the first three parts are used.
      string[] timeParts = (token + ":00").Split(':', '.');
      if (timeParts.Length < 3 || timeParts.Length > 5)
        return null;
      int hour = FtpListingParser.ParseInt(timeParts[0]);
      int minute = FtpListingParser.ParseInt(timeParts[1]);
      int second = FtpListingParser.ParseInt(timeParts[2]);
      DateTime modified;
      try
      {
        modified = new DateTime(year, month, day, hour, minute, second);
      }
      catch
      {
        modified = DateTime.Now;
      }
      return FtpListingParser.CreateFileInfo(fileSystem, line, FtpFileOs.Vms, name, size, type, modified, null, null, null, null);
    }

    /// <summary>
    /// Reads data set lines whose third column is a 10-character date starting with "19" or "20".
    /// The column header line is rejected.
    /// </summary>
    private static FtpFileInfo ParseZosLine(FtpFileSystem fileSystem, string line)
    {
      int index = 0;
      string volume = FtpListingParser.NextToken(line, ref index);
      if (volume == null)
        return null;
      string unit = FtpListingParser.NextToken(line, ref index);
      if (unit == null)
        return null;
      string referred = FtpListingParser.NextToken(line, ref index);
      if (referred == null)
        return null;
      if (volume == "Volume" && unit == "Unit" && referred == "Referred")
        return null;
      if (referred.Length != 10)
        return null;
      string name = null;
      string organization = null;
      string token;
      // Keeps the last two tokens of the line: the last is the data set name and the one before it
      // is the organization. Only the PS, PO and PO-E organizations are accepted.
      while ((token = FtpListingParser.NextToken(line, ref index)) != null)
      {
        organization = name;
        name = token;
      }
      if (organization == null)
        return null;
      if (organization != "PS" && organization != "PO" && organization != "PO-E")
        return null;
      if (!referred.StartsWith("20") && !referred.StartsWith("19"))
        return null;
      // Unlike the other parsers, this one does not go through CreateFileInfo. The size is always
      // 0 and the time is the current time.
      return new FtpFileInfo(fileSystem, line, FtpFileOs.Zos, "!", name, 0L, FtpFileType.File, DateTime.Now, null, null, null, null);
    }
  }
}
