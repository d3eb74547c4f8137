/*
 * Holds one record parsed from a comma-separated entry, optionally wrapped in parentheses.
 * ToString shows only Label and Count.
 */
using System;
using System.Text;

namespace Records2 {

	public class LineRecord {

		public int Id;
		public string Tag;
		public int Cost;
		public int Duration;
		public int Priority;
		public string Label;
		public float Weight;
		public int Rank;
		public string Code;
		public int Count;
		public string Note;
		public int Version;
		public int Slot;

		public override string ToString() {
			return this.Label + ": " + this.Count;
		}

		public bool Parse(string entry) {
			// Drops the first and last character, e.g. "(1,a,2,0.5,t)" becomes "1,a,2,0.5,t".
			if (entry.Length >= 2 && entry[0] == '(') {
				entry = entry.Substring(1, entry.Length - 2);
			}
			string[] numbers = entry.Split(',');
			// Fewer than five fields returns false. Five to eight fields fill Id, Label, Count,
			// Weight and Tag. Nine add Cost, Duration, Code and Rank. A tenth is Base64 UTF-8 text
			// for Note.
			if (numbers.Length >= 5) {
				this.Id = Convert.ToInt32(numbers[0]);
				this.Label = numbers[1];
				this.Count = Convert.ToInt32(numbers[2]);
				// Invariant culture, so '.' is the decimal separator.
				this.Weight = (float)Convert.ToDouble(numbers[3], System.Globalization.CultureInfo.InvariantCulture);
				this.Tag = numbers[4];
				if (numbers.Length >= 9) {
					this.Cost = Convert.ToInt32(numbers[5]);
					this.Duration = Convert.ToInt32(numbers[6]);
					this.Code = numbers[7];
					this.Rank = Convert.ToInt32(numbers[8]);
					this.Note = string.Empty;
					if (numbers.Length >= 10) {
						byte[] binaryData = Convert.FromBase64String(numbers[9]);
						this.Note = Encoding.UTF8.GetString(binaryData);
					}
				}
				return true;
			}
			return false;
		}
	}
}
