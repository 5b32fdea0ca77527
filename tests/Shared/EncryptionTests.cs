using ChatApp.CrossPlatform.Shared;
using Xunit;

namespace ChatApp.Tests.Shared
{
	public class EncryptionTests
	{
		[Fact]
		public void DecryptReversesEncrypt()
		{
			string encrypted = Encryption.Encrypt("a value ü");
			Assert.NotEqual("a value ü", encrypted);
			Assert.Equal("a value ü", Encryption.Decrypt(encrypted));
		}

		[Fact]
		public void VerifyHashChecksARandomlySaltedHash()
		{
			string hash = Encryption.ComputeHash("password", Encryption.HASHALGORITHM, null);

			Assert.True(Encryption.VerifyHash("password", Encryption.HASHALGORITHM, hash));
			Assert.False(Encryption.VerifyHash("Password", Encryption.HASHALGORITHM, hash));
			Assert.Equal(Encryption.ComputeStaticHash("x"), Encryption.ComputeStaticHash("x"));
		}

		[Fact]
		public void IsValidHashFormatNeedsBase64OfTheAlgorithmsLength()
		{
			Assert.True(Encryption.IsValidHashFormat(Encryption.ComputeStaticHash("x"), Encryption.HASHALGORITHM));
			Assert.False(Encryption.IsValidHashFormat("not base64!", Encryption.HASHALGORITHM));
			Assert.False(Encryption.IsValidHashFormat("AAAA", Encryption.HASHALGORITHM));
		}
	}
}
