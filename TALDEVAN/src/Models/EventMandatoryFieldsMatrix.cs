/*
 * Tells which fields an event must fill, keyed by handling code, reference type and event type. A
 * lookup takes the first row that matches all three keys. It can narrow the result to event-level
 * or piece-level fields, and it returns an empty list when no row matches. Each field carries a
 * soft or hard mandatory level and an optional amount.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static TALDEVAN.Models.EventModel;

namespace TALDEVAN.Models
{
	public class EventMandatoryFieldsMatrix : List<EventMandatoryFieldsMatrix.MatrixRow>
	{
		public List<MandatoryField> GetMandatoryFieldsFor(EventSubmitModel evtModel, Level? level = null)
		{
			// A null model or a null ValidationModel throws, rather than returning an empty list.
			if (evtModel?.ValidationModel == null)
			{
				throw new NotSupportedException("EventModel and Event.Validation must be filled");
			}
			return GetMandatoryFieldsFor(evtModel.ValidationModel.Handling, evtModel.RefType, evtModel.EventType, level);
		}

		public List<MandatoryField> GetMandatoryFieldsFor(HandlingCode handlingCode, string refType, string eventType, Level? level)
		{
			// The string keys use ordinal equality, so case matters. If rows repeat the same keys,
			// the earliest row wins.
			var rules = this.FirstOrDefault(i => i.HandlingCode == handlingCode && i.RefType == refType && i.EventType == eventType);
			if (rules != null)
			{
				if (level.HasValue)
				{
					return rules.MandatoryFields.Where(m => m.FieldLevel == level.Value).ToList();
				}
				else
				{
					// This returns the row's own list, not a copy, so changes made by the caller
					// alter the matrix.
					return rules.MandatoryFields;
				}
			}
			else
			{
				return new List<MandatoryField>();
			}
		}

		public class MatrixRow
		{
			public HandlingCode HandlingCode { get; set; }
			public string RefType { get; set; }
			public string EventType { get; set; }
			public List<MandatoryField> MandatoryFields { get; set; } = new List<MandatoryField>();

			public MatrixRow() { }
			public MatrixRow(HandlingCode handlingCode, string refType, string eventType)
			{
				this.HandlingCode = handlingCode;
				this.RefType = refType;
				this.EventType = eventType;
			}
		}

		public class MandatoryField
		{
			public MandatoryLevel MandatoryLevel { get; set; }
			public Level FieldLevel { get; set; }
			public string FieldName { get; set; }
			public int? Amount { get; set; }

			public MandatoryField() { }
			public MandatoryField(string fieldName, int? amount = null)
			{
				this.FieldName = fieldName;
				this.Amount = amount;
			}
		}

		public enum Level
		{
			Event,
			Piece
		}

		public enum MandatoryLevel
		{
			SoftMandatory,
			HardMandatory
		}
	}
}
