/*
 * One analytics parameter row: the strings st1, st2 and st3, a length-capped name n, the integers
 * v (default 1) and l, and json_data. ToArray returns these in a fixed order, with nulls replaced
 * by empty strings.
 */
namespace com.fenbenix.td.statistics
{
	public class KontagentLogParam
	{
		public KontagentLogParam() { }

		public string st1 = string.Empty;
		public string st2 = string.Empty;
		private string _n = string.Empty;

		/// <summary>
		/// A name of 31 or more characters is cut to its first 31, so a 40-character name keeps 31.
		/// </summary>
		public string n
		{
			get
			{
				return this._n;
			}
			set
			{
				if (this._n != value) {
					this._n = value;
					if (value != null && value.Length >= 31) {
						this._n = value.Substring(0, 31);
					}

				}
			}
		}
		public int v = 1;
		public int l = 0;
		public string json_data = string.Empty;
		public string st3 = string.Empty;

		public object[] ToArray()
		{
			return new object[]{
				(this.st1 == null ? string.Empty : this.st1)
				, (this.st2 == null ? string.Empty : this.st2)
				, (this.n == null ? string.Empty : this.n)
				, this.v
				, this.l
				, (this.json_data == null ? string.Empty : this.json_data)
				, (this.st3 == null ? string.Empty : this.st3)
			};
		}
	}
}
