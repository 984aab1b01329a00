using System.Text;

namespace SolroZo.Common
{
	public static class Helper
	{
		/// <summary>
		/// Characters kept besides letters, digits and spaces: those that are safe in file names,
		/// URLs and mail attachment names alike.
		/// </summary>
		private const string KeptCharacters = "._-()[],'!@$=;";

		/// <summary>
		/// Replaces each character that is not a letter, digit, space or one of
		/// <see cref="KeptCharacters"/> (e.g. control characters, / \ : * ? " &lt; &gt; | # % &amp;)
		/// by '_'. "budget.xlsx" stays as it is; "Q1: plan?.docx" becomes "Q1_ plan_.docx".
		/// Null gives an empty text.
		/// </summary>
		public static string ReplaceSpecialChars(string text)
		{
			if (string.IsNullOrEmpty(text))
			{
				return string.Empty;
			}

			StringBuilder result = new StringBuilder(text.Length);
			foreach (char c in text)
			{
				bool kept = char.IsLetterOrDigit(c) || c == ' ' || KeptCharacters.IndexOf(c) >= 0;
				result.Append(kept ? c : '_');
			}
			return result.ToString();
		}
	}
}
