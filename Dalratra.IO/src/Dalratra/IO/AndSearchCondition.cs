/*
 * Combines two or more search conditions so that an item passes only when none of them rejects it.
 * Arguments are normalised by SearchCondition's parameter conversion, and the scope reported by
 * FileTypes is the union of the children's scopes.
 */
using System;
using System.Collections.Generic;

namespace Dalratra.IO
{
	public class AndSearchCondition : SearchCondition
	{
		private readonly SearchCondition[] _conditions;

		public AndSearchCondition(params object[] conditions) : base(SearchConditionFileTypes.Any)
		{
			this._conditions = _CreateSearchConditionsFromParameters(conditions);
			// Counted after conversion, so blank strings do not count: ("*.txt", "  ") leaves a
			// single condition and throws.
			if (this._conditions.Length < 2)
				throw new ArgumentOutOfRangeException("conditions", this._conditions.Length, "An AndSearchCondition requires at least two conditions.");
		}

		public override bool Matches(IFileInfo item)
		{
			// OutOfScope counts as a match; only a child answering No rejects the item.
			return (AndSearchCondition.MatchesAllConditions(item, this._conditions, this.FileTypes) != SearchConditionResult.No);
		}

		public System.Collections.IEnumerable Conditions
		{
			get { return this._conditions; }
		}

		public override SearchConditionFileTypes FileTypes
		{
			get
			{
				SearchConditionFileTypes types = SearchConditionFileTypes.None;
				SearchCondition[] conditions = this._conditions;
				for (int condIndex = 0; condIndex < conditions.Length; condIndex++)
				{
					SearchCondition cond = conditions[condIndex];
					types |= cond.FileTypes;
				}
				return types;
			}
			set
			{
				SearchCondition[] conditions = this._conditions;
				for (int condIndex = 0; condIndex < conditions.Length; condIndex++)
				{
					SearchCondition cond = conditions[condIndex];
					cond.FileTypes = value;
				}
			}
		}
	}
}
