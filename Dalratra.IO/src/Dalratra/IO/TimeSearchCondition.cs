using System;

namespace Dalratra.IO
{
	/// <summary>
	/// Represents time search conditions.
	/// </summary>
	public class TimeSearchCondition : SearchCondition
	{
		/// <summary>
		/// Flags selecting which file times must fall within the range.
		/// </summary>
		private readonly SearchConditionFileTimeTypes applicableDateTimes;

		/// <summary>
		/// DateTime.Compare looks at ticks only and ignores Kind, so a UTC bound against a local
		/// file time compares raw tick values.
		/// </summary>
		private readonly DateTime to;
		private readonly DateTime from;

		/// <summary>
		/// Inialize a new instance.
		/// </summary>
		/// <param name="from">From when files will be compared.</param>
		/// <param name="to">To when files will be compared.</param>
		public TimeSearchCondition(DateTime from, DateTime to)
			: this(from, to, SearchConditionFileTimeTypes.LastWrite, SearchConditionFileTypes.Any)
		{
		}

		/// <summary>
		/// Inialize a new instance.
		/// </summary>
		/// <param name="from">From when files will be compared.</param>
		/// <param name="to">To when files will be compared.</param>
		/// <param name="applicableDateTimes">Applicable date time(s)</param>
		public TimeSearchCondition(DateTime from, DateTime to, SearchConditionFileTimeTypes applicableDateTimes)
			: this(from, to, applicableDateTimes, SearchConditionFileTypes.Any)
		{
		}

		/// <summary>
		/// Inialize a new instance.
		/// </summary>
		/// <param name="from">From when files will be compared.</param>
		/// <param name="to">To when files will be compared.</param>
		/// <param name="fileTypes">Applicable file types.</param>
		public TimeSearchCondition(DateTime from, DateTime to, SearchConditionFileTypes fileTypes)
			: this(from, to, SearchConditionFileTimeTypes.LastWrite, fileTypes)
		{
		}

		/// <summary>
		/// Inialize a new instance.
		/// </summary>
		/// <param name="from">From when files will be compared.</param>
		/// <param name="to">To when files will be compared.</param>
		/// <param name="applicableDateTimes">Applicable date time(s)</param>
		/// <param name="fileTypes">Applicable file types.</param>
		public TimeSearchCondition(DateTime from, DateTime to, SearchConditionFileTimeTypes applicableDateTimes,
			SearchConditionFileTypes fileTypes)
			: base(fileTypes)
		{
			// No check that from is not after to; if it is, any selected time type rejects every
			// file.
			this.from = from;
			this.to = to;
			this.applicableDateTimes = applicableDateTimes;
		}

		/// <summary>
		/// Tells whether the specified file searched.
		/// </summary>
		/// <param name="file">Compared file.</param>
		/// <returns></returns>
		public override bool Matches(IFileInfo file)
		{
			// Check the parameter.
			if (file == null)
				throw new ArgumentNullException("file");

			// Check applicable datetime.
			if ((SearchConditionFileTimeTypes & SearchConditionFileTimeTypes.LastWrite) != 0)
				if (DateTime.Compare(file.LastWriteTime, from) < 0 || DateTime.Compare(file.LastWriteTime, to) > 0)
					return false;
			// Each selected time type must pass on its own, so the checks combine with AND. Both
			// ends are inclusive: with from 10:00 and to 12:00, a time of 12:00 matches and
			// 12:00:01 does not.
			if ((SearchConditionFileTimeTypes & SearchConditionFileTimeTypes.Creation) != 0)
				if (DateTime.Compare(file.CreationTime, from) < 0 || DateTime.Compare(file.CreationTime, to) > 0)
					return false;
			if ((SearchConditionFileTimeTypes & SearchConditionFileTimeTypes.LastAccess) != 0)
				if (DateTime.Compare(file.LastAccessTime, from) < 0 || DateTime.Compare(file.LastAccessTime, to) > 0)
					return false;
			// With no time flags set, every non-null file matches.
			return true;
		}

		/// <summary>
		/// Gets way of compare files by datetime.
		/// </summary>
		public SearchConditionFileTimeTypes SearchConditionFileTimeTypes
		{
			get { return applicableDateTimes; }
		}

		/// <summary>
		/// Gets ending date time to search which are accepted by this search condition.
		/// </summary>
		public DateTime To
		{
			get { return to; }
		}

		/// <summary>
		/// Gets starting date time to search which are accepted by this search condition.
		/// </summary>
		public DateTime From
		{
			get { return from; }
		}
	}
}
