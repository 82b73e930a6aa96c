/*
 * Matches entries whose attributes share at least one flag with a configured FileAttributes mask.
 */
using System;
using System.IO;

namespace Dalratra.IO
{
	public class AttributeSearchCondition : SearchCondition
	{
		private readonly FileAttributes _attributes;

		public AttributeSearchCondition(FileAttributes attributes) : this(attributes, SearchConditionFileTypes.Any)
		{
		}

		public AttributeSearchCondition(FileAttributes attributes, SearchConditionFileTypes fileType) : base(fileType)
		{
			this._attributes = attributes;
		}

		public override bool Matches(IFileInfo file)
		{
			if (file == null)
				throw new ArgumentNullException("file");

			// Any shared bit suffices: a mask of Hidden | System matches a hidden file that is not
			// a system file, and an empty mask never matches.
			return ((file.Attributes & this.Attributes) != 0);
		}

		public System.IO.FileAttributes Attributes
		{
			get { return this._attributes; }
		}
	}
}
