/*
 * Base for file search filters: each condition holds file-type flags that scope it, and subclasses
 * decide the match itself. The bool helpers skip conditions whose scope excludes the entry's kind,
 * while the three-valued helpers report OutOfScope when a condition's scope shares no flag with
 * the requested types. Static helpers fold a condition array with and/or logic, and a converter
 * turns mixed arguments into a condition array.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Dalratra.IO
{
	public abstract class SearchCondition
	{
		private SearchConditionFileTypes _fileTypes;

		public abstract bool Matches(IFileInfo file);

		protected SearchCondition(SearchConditionFileTypes fileTypes)
		{
			this._fileTypes = fileTypes;
		}


		public override string ToString()
		{
			return "SearchCondition, FileType: " + this._fileTypes;
		}

		/// <summary>
		/// FileAttributes values become attribute conditions, strings become name conditions,
		/// conditions pass through, and arrays are flattened recursively; anything else throws. For
		/// example ("*.txt ", FileAttributes.Hidden) yields a name condition for "*.txt" and an
		/// attribute condition for Hidden.
		/// </summary>
		internal static SearchCondition[] _CreateSearchConditionsFromParameters(params object[] conditions)
		{
			if (conditions == null || conditions.Length == 0)
				return new SearchCondition[0];

			// An argument that is exactly a SearchCondition[] is returned as that same array, so
			// the caller shares it.
			if (conditions.GetType() == typeof(SearchCondition[]))
				return (SearchCondition[])conditions;

			List<SearchCondition> conds = new List<SearchCondition>();
			foreach (object condition in conditions)
			{
				if (condition is FileAttributes)
				{
					conds.Add(new AttributeSearchCondition((FileAttributes)condition));
				}
				else if (condition is string)
				{
					// TrimEnd with no characters strips trailing white space; a blank string adds
					// no condition.
					string pattern = ((string)condition).TrimEnd(new char[0]);
					if (pattern.Length != 0)
						conds.Add(new NameSearchCondition(pattern));
				}
				else if (condition is SearchCondition)
				{
					conds.Add((SearchCondition)condition);
				}
				else if (condition is Array)
				{
					SearchCondition[] scs = condition as SearchCondition[];
					if (scs != null)
						conds.AddRange(scs);
					else
						foreach (object sc in ((Array)condition))
							conds.AddRange(_CreateSearchConditionsFromParameters(sc));
				}
				else
				{
					throw new ArgumentException("Unrecognized search condition type in the conditions parameter array.", "conditions");
				}
			}

			return conds.ToArray();
		}


		#region Public Methods

		public virtual SearchConditionResult Matches(IFileInfo file, SearchConditionFileTypes fileTypes)
		{
			// OutOfScope when this condition's flags and the requested flags share no bit;
			// otherwise Yes or No from Matches.
			if ((this._fileTypes & fileTypes) == 0)
				return SearchConditionResult.OutOfScope;

			if (this.Matches(file))
				return SearchConditionResult.Yes;

			return SearchConditionResult.No;
		}

		protected virtual bool MatchesFileType(IFileInfo file)
		{
			if (file == null)
				throw new ArgumentNullException("file");

			// Checked in the order directory, file, symlink, so the first kind the entry reports
			// decides which flag is tested; an entry of none of these kinds is out of scope.
			if (file.IsDirectory)
				return ((this._fileTypes & Dalratra.IO.SearchConditionFileTypes.Directory) == SearchConditionFileTypes.Directory);

			if (file.IsFile)
				return ((this._fileTypes & Dalratra.IO.SearchConditionFileTypes.File) == SearchConditionFileTypes.File);

			if (file.IsSymlink)
				return ((this._fileTypes & Dalratra.IO.SearchConditionFileTypes.Symlink) == SearchConditionFileTypes.Symlink);

			return false;
		}

		public static bool MatchesAllConditions(IFileInfo file, SearchCondition[] conditions)
		{
			if (file == null)
				throw new ArgumentNullException("file");

			if (conditions == null)
				throw new ArgumentNullException("conditions");

			// Conditions not scoped to the entry's kind are skipped, so an empty array, or one
			// with no applicable condition, yields true.
			foreach (SearchCondition condition in conditions)
			{
				if (!condition.MatchesFileType(file))
					continue;

				if (!condition.Matches(file))
					return false;
			}

			return true;
		}

		public static SearchConditionResult MatchesAllConditions(IFileInfo file, SearchCondition[] conditions, SearchConditionFileTypes fileTypes)
		{
			// No as soon as any condition says No, Yes if at least one said Yes, otherwise
			// OutOfScope, also for an empty array; OutOfScope, Yes, OutOfScope gives Yes.
			SearchConditionResult oneOfTheConditionsMatches = SearchConditionResult.OutOfScope;

			if (file == null)
				throw new ArgumentNullException("file");

			if (conditions == null)
				throw new ArgumentNullException("conditions");

			foreach (SearchCondition condition in conditions)
			{
				SearchConditionResult matches = condition.Matches(file, fileTypes);
				switch (matches)
				{
					case SearchConditionResult.Yes:
						oneOfTheConditionsMatches = SearchConditionResult.Yes;
						break;

					case SearchConditionResult.No:
						return SearchConditionResult.No;
				}
			}

			return oneOfTheConditionsMatches;
		}

		public static bool MatchesOneCondition(IFileInfo file, SearchCondition[] conditions)
		{
			bool oneOfTheConditionsIsInRange = false;

			if (file == null)
				throw new ArgumentNullException("file");

			if (conditions == null)
				throw new ArgumentNullException("conditions");

			foreach (SearchCondition condition in conditions)
			{
				if (!condition.MatchesFileType(file))
					continue;

				oneOfTheConditionsIsInRange = true;
				if (condition.Matches(file))
				{
					return true;
				}
			}

			// Reached only when no applicable condition matched: false if at least one applied,
			// true when none applied or the array is empty.
			return !oneOfTheConditionsIsInRange;
		}

		public static SearchConditionResult MatchesOneCondition(IFileInfo file, SearchCondition[] conditions, SearchConditionFileTypes fileTypes)
		{
			// Yes as soon as any condition says Yes, No if at least one said No, otherwise
			// OutOfScope; No, OutOfScope gives No.
			SearchConditionResult oneOfTheConditionsMatches = SearchConditionResult.OutOfScope;

			if (file == null)
				throw new ArgumentNullException("file");

			if (conditions == null)
				throw new ArgumentNullException("conditions");

			foreach (SearchCondition condition in conditions)
			{
				SearchConditionResult matches = condition.Matches(file, fileTypes);
				switch (matches)
				{
					case SearchConditionResult.Yes:
						return SearchConditionResult.Yes;

					case SearchConditionResult.No:
						oneOfTheConditionsMatches = SearchConditionResult.No;
						break;
				}
			}

			return oneOfTheConditionsMatches;
		}
		#endregion

		#region Public Properties

		public virtual SearchConditionFileTypes FileTypes
		{
			get { return this._fileTypes; }

			set { this._fileTypes = value; }
		}
		#endregion
	}
}
