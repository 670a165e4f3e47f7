/*
 * Phone number and country code, with empty strings stored in place of null arguments.
 */
namespace FENREREN.Core.Users
{
	public class Phone
	{
		public string CountryCode;

		public string Number;

		public Phone(string countryCode, string phoneNumber)
		{
			CountryCode = countryCode == null ? string.Empty : countryCode;
			Number = phoneNumber == null ? string.Empty : phoneNumber;
		}
	}
}
