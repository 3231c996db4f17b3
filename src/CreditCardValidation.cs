/*
 * Checks card numbers by issuer prefix and length, using one regular expression per card type, and
 * then by the Luhn checksum. The untyped overload accepts a number that is valid for any type.
 * Spaces are stripped before matching and dashes after it.
 */
using System.Text.RegularExpressions;

public class CreditCardValidation {
	public enum CreditCardType {
		Visa,
		MasterCard,
		Discover,
		AmericanExpress,
		Diners
	}
	
	public static bool IsValid(string ccnum) {
		foreach (CreditCardType type in System.Enum.GetValues(typeof(CreditCardType))) {
			if (IsValid(type, ccnum)) {
				return true;
			}
		}
		return false;
	}

	public static bool IsValid(CreditCardType type, string ccnum) {
		ccnum = string.Join(string.Empty, ccnum.Split(' '));
		string pattern = string.Empty;
		if (type == CreditCardType.Visa) {
			pattern = @"^4\d{3}-?\d{4}-?\d{4}-?\d{4}$";
		} else if (type == CreditCardType.MasterCard) {
			pattern = @"^5[1-5]\d{2}-?\d{4}-?\d{4}-?\d{4}$";
		} else if (type == CreditCardType.Discover) {
			pattern = @"^6011-?\d{4}-?\d{4}-?\d{4}$";
		} else if (type == CreditCardType.AmericanExpress) {
			pattern = @"^3[4,7]\d{13}$";
		} else if (type == CreditCardType.Diners) {
			pattern = @"^3[0,6,8]\d{12}$";
		} else {
			return false;
		}
		if (!Regex.IsMatch(ccnum, pattern)) {
			return false;
		}

		ccnum = string.Join(string.Empty, ccnum.Split('-'));
		
		int checksum = 0;
		// Sums the undoubled digits, meaning the rightmost digit and every second one leftward;
		// for 16 digits, i runs from 2 to 16 and reads indexes 1, 3, ..., 15.
		for (int i = 2 - (ccnum.Length % 2); i <= ccnum.Length; i += 2) {
			checksum += (int) char.GetNumericValue(ccnum[i - 1]);
		}

		// Doubles the remaining digits and subtracts 9 from any result over 9, so 8 becomes 16 and
		// then 7.
		for (int i = (ccnum.Length % 2) + 1; i < ccnum.Length; i += 2) {
			int digit = (int) char.GetNumericValue(ccnum[i - 1]) * 2;
			if (digit < 10) checksum += digit;
			else checksum += (digit - 9);
		}

		return checksum % 10 == 0;
	}
}
