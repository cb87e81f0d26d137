/*
 * Checks that Aes.Encrypt_AES changes the text, gives the same cipher on every call and decrypts
 * back to the text, and that a short cipher decrypts to an empty string.
 */
using Common;
using Xunit;

namespace Common.Tests
{
	[Collection("Common")]
	public class AesTests
	{
		[Fact]
		public void RoundTripsAndIsDeterministic()
		{
			string text = "Download complete, 下载完成";
			string cipher = Aes.Encrypt_AES(text);
			Assert.NotEqual(text, cipher);
			Assert.Equal(cipher, Aes.Encrypt_AES(text));
			Assert.Equal(text, Aes.Decrypt_AES(cipher));
		}

		[Fact]
		public void ShortInputDecryptsToEmpty()
		{
			Assert.Equal("", Aes.Decrypt_AES("abcdefghij"));
		}
	}
}
