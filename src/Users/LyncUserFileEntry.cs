/*
 * Parses one user-list entry into a SIP address and trimmed extensions, and gives it value
 * equality: Equals and != defer to ==, while GetHashCode combines the case-insensitive address
 * hash with each extension's hash so equal entries hash alike.
 */
using System;
using System.Linq;

namespace TorroVo.Users
{
    public class LyncUserFileEntry
	{
		private static readonly string[] s_emptyExtensions = new string[0];

		private static readonly char[] s_splitChars = new[] { '|' };

		private readonly string _sipUri;

		private readonly string _rawExtension;

		private readonly string[] _allExtensions;

		public string SipUri => _sipUri;

	    public string RawExtension => _rawExtension;

	    public string[] AllExtensions => _allExtensions;

		public LyncUserFileEntry(string sipUri, string extension)
		{
			if (string.IsNullOrEmpty(sipUri))
			{
				throw new ArgumentException("sipUri");
			}

			_sipUri = sipUri;
			_rawExtension = extension;

			// Null or empty input shares one empty array, so AllExtensions is never null.
			if (string.IsNullOrEmpty(extension))
			{
				_allExtensions = s_emptyExtensions;
				return;
			}

			// Blank pieces are dropped and the rest trimmed, so " 101| |102 " yields ["101",
			// "102"].
			_allExtensions = extension.Split(s_splitChars)
				.Where(x => !string.IsNullOrWhiteSpace(x))
				.Select(x => x.Trim())
				.ToArray();
	    }

		public override string ToString()
		{
			return "SipUri: '" + SipUri + "', Extensions: '" + string.Join("|", _allExtensions) + "'";
		}

		public override bool Equals(object obj)
		{
			return obj is LyncUserFileEntry && (LyncUserFileEntry)obj == this;
		}

		public override int GetHashCode()
		{
			var result = StringComparer.OrdinalIgnoreCase.GetHashCode(_sipUri);
			foreach (string item in _allExtensions.OrderBy(x => x))
			{
				result = result ^ item.GetHashCode();
			}

			return result;
		}

		public static bool operator ==(LyncUserFileEntry x, LyncUserFileEntry y) {
			if(ReferenceEquals(x,y)) { return true; }
			// Casting to object keeps these null checks from calling this operator again.
			if((object)x == null || (object)y == null) { return false; }
			if(x._sipUri.Equals(y._sipUri, StringComparison.OrdinalIgnoreCase))
			{
				// Sorting both sides makes extension order irrelevant, while a repeated extension
				// still has to appear the same number of times in both.
				return x._allExtensions.OrderBy(z => z).SequenceEqual(y._allExtensions.OrderBy(z => z));
			}

			return false;
		}

		public static bool operator !=(LyncUserFileEntry x, LyncUserFileEntry y)
		{
			return !(x == y);
		}
	}
}
