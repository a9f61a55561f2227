/*
 * Reads the current Windows identity for its account name, its domain part and its group names,
 * and hashes text with SHA-1. The group checks rebuild the upper-cased group list on every call
 * and upper-case the requested names too, so matching ignores case.
 */
using System;
using System.Collections.Specialized;
using System.Windows.Forms;
using System.Security.Principal;
using System.Security.Cryptography;

namespace VeltaDex.GUIControls {
	public class SecurityUtils {

		public static string GetUserName() {
			return WindowsIdentity.GetCurrent().Name;
		}

		public static string GetUserDomain() {
			string name = WindowsIdentity.GetCurrent().Name;
			return name.Substring(0, name.LastIndexOf('\\'));
		}

		public static StringCollection GetUserGroups() {
			WindowsIdentity identity = WindowsIdentity.GetCurrent();
			StringCollection returnCollection = new StringCollection();
			foreach (IdentityReference group in identity.Groups) {
				string groupName = ((NTAccount)group.Translate(typeof(NTAccount))).Value.ToUpper();
				returnCollection.Add(groupName);
			}
			return returnCollection;
		}

		public static bool IsUserInGroup(string group) {
			StringCollection userGroups = SecurityUtils.GetUserGroups();
			foreach (string g in userGroups) {
				if (g == group.ToUpper()) {
					return true;
				}
			}
			return false;
		}

		public static bool IsUserInAnyGroup(StringCollection groups) {
			StringCollection userGroups = SecurityUtils.GetUserGroups();
			foreach(string userGroup in userGroups) {
				foreach (string g in groups) {
					if (userGroup == g.ToUpper()) {
						return true;
					}
				}
			}
			return false;
		}

		public static string GetSHA1Base64HashString(string plainText) {
			SHA1Managed sha1 = new SHA1Managed();
			// ASCII encoding turns any non-ASCII character into '?'; the 20-byte SHA-1 digest
			// becomes a 28-character Base64 string.
			byte[] plainTextBytes = System.Text.Encoding.ASCII.GetBytes(plainText);
			byte[] hashBytes = sha1.ComputeHash(plainTextBytes);
			return System.Convert.ToBase64String(hashBytes);
		}
	}
}
