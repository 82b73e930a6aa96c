/*
 * Tests the search condition classes against real disk entries made in a temporary folder: name
 * masks, size ranges, modification times and attributes. It also covers And, Or and Not
 * combinations and the constructor checks that refuse bad masks or too few operands. Every case is
 * one Matches call whose expected result follows from the sizes, names and times set up at the
 * start.
 */
using System;
using System.IO;
using Dalratra.IO;
using Xunit;

namespace Dalratra.Tests.IO
{
	public class SearchConditionTests
	{
		[Fact]
		public void MasksSizesTimesAttributesAndCombinations()
		{
			using (IoTemp t = new IoTemp())
			{
				// The upper-case name tests that masks ignore case. Its 15 bytes lie inside the 10
				// to 20 size range, while readme holds only 1 byte.
				DiskFileInfo txt = IoTemp.Info(t.Write("Ab.TXT", new string('x', 15)));
				DiskFileInfo log = IoTemp.Info(t.Write("readme", "x"));
				Directory.CreateDirectory(t.P("dir"));
				DiskFileInfo dir = IoTemp.Info(t.P("dir"));
				// The info is read again after the time change so that it holds the 2001 time.
				File.SetLastWriteTime(txt.FullName, new DateTime(2001, 1, 1));
				txt = IoTemp.Info(txt.FullName);

				Assert.True(new NameSearchCondition("*.txt").Matches(txt));
				// A mask starting with a colon never matches this file, whatever the second
				// argument. The plain mask with false as the second argument does not match it
				// either.
				Assert.False(new NameSearchCondition(":*.txt", SearchConditionFileTypes.Any).Matches(txt));
				Assert.False(new NameSearchCondition(":*.txt").Matches(txt));
				Assert.False(new NameSearchCondition(":*.txt", true).Matches(txt));
				Assert.False(new NameSearchCondition("*.txt", false).Matches(txt));
				Assert.True(new NameSearchCondition("A?.TXT").Matches(txt));
				// A semicolon separates masks and any one of them is enough; "*.*" matches readme
				// even though it has no dot.
				Assert.True(new NameSearchCondition("*.log;*.*").Matches(log));
				Assert.False(new NameSearchCondition("*.log|*.bak").Matches(log));

				Assert.True(new SizeSearchCondition(10, 20).Matches(txt));
				Assert.False(new SizeSearchCondition(10, 20).Matches(log));

				// The txt file was dated 2001, inside the 2000 to 2002 range; readme keeps its
				// current write time, outside the range.
				Assert.True(new TimeSearchCondition(new DateTime(2000, 1, 1), new DateTime(2002, 1, 1)).Matches(txt));
				Assert.False(new TimeSearchCondition(new DateTime(2000, 1, 1), new DateTime(2002, 1, 1)).Matches(log));

				Assert.True(new AttributeSearchCondition(FileAttributes.Directory).Matches(dir));
				Assert.False(new AttributeSearchCondition(FileAttributes.Directory).Matches(txt));
				// Conditions also work on infos built straight from a path, and a name mask needs
				// no existing file: new.bak is never written.
				Assert.True(new AttributeSearchCondition(FileAttributes.Directory).Matches(new DiskFileInfo(t.P("dir"))));
				Assert.True(new NameSearchCondition("*.bak").Matches(new DiskFileInfo(t.P("new.bak"))));

				// The string operand acts as a name mask beside the size condition, so a file must
				// both end in .txt and be 10 to 100 bytes.
				SearchCondition bigTxt = new AndSearchCondition("*.txt", new SizeSearchCondition(10, 100));
				Assert.True(bigTxt.Matches(txt));
				Assert.False(bigTxt.Matches(log));
				// readme matches through its 1-byte size, inside 0 to 1; Ab.TXT fails both, being
				// 15 bytes and not .bak.
				SearchCondition either = new OrSearchCondition("*.bak", new SizeSearchCondition(0, 1));
				Assert.True(either.Matches(log));
				Assert.False(either.Matches(txt));
				Assert.True(new NotSearchCondition(bigTxt).Matches(log));
				Assert.False(new NotSearchCondition(bigTxt).Matches(txt));
				Assert.True(log.Matches(new NameSearchCondition("read*")));
			}
		}

		[Fact]
		public void BadConditionsAreRefused()
		{
			// Null, blank, or path-containing masks are refused, and an And or Or built from a
			// single operand is out of range.
			Assert.Throws<ArgumentNullException>(() => new NameSearchCondition(null));
			Assert.Throws<ArgumentException>(() => new NameSearchCondition("   "));
			Assert.Throws<ArgumentException>(() => new NameSearchCondition("dir" + Path.DirectorySeparatorChar + "*.txt"));
			Assert.Throws<ArgumentOutOfRangeException>(() => new OrSearchCondition("*.txt"));
			Assert.Throws<ArgumentOutOfRangeException>(() => new AndSearchCondition(new SizeSearchCondition(0, 1)));
		}
	}
}
