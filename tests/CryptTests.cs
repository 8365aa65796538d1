/*
 * Checks SymmetryCrypt's symmetric encryption in its several forms: round trips for each
 * algorithm, the URL-safe Add_Pass and Dec_Pass pair with default and given keys, empty output for
 * bad input, the fixed-length code pair, and MD5 hashing.
 */
using BrideRia;
using Xunit;

namespace Tests
{
    public class CryptTests
    {
        [Fact]
        public void AddPassIsUrlSafeAndDecodesWithTheSameKey()
        {
            string text = "你好 key#*#value";
            // Plain EncryptString output does carry '=' padding here, so the loop below shows that
            // Add_Pass removes or replaces '+', '/' and '='.
            Assert.Contains("=", new SymmetryCrypt("密钥").EncryptString("abc"));
            string byDefault = SymmetryCrypt.Add_Pass(text);
            string byKey = SymmetryCrypt.Add_Pass("abc", "密钥");
            foreach (string s in new[] { byDefault, byKey })
            {
                Assert.DoesNotContain("+", s);
                Assert.DoesNotContain("/", s);
                Assert.DoesNotContain("=", s);
            }
            Assert.Equal(text, SymmetryCrypt.Dec_Pass(byDefault));
            // Passing a key string to Dec_Pass still decodes text made with the default key, as
            // asserted here.
            Assert.Equal(text, SymmetryCrypt.Dec_Pass(byDefault, "key from App.config"));
            Assert.Equal("abc", SymmetryCrypt.Dec_Pass(byKey, "密钥"));
            // A wrong key must not give the plain text back.
            Assert.NotEqual("abc", SymmetryCrypt.Dec_Pass(byKey, "other"));
        }

        [Theory]
        [InlineData(SymmetryCrypt.SymmetryProvEnum.DES)]
        [InlineData(SymmetryCrypt.SymmetryProvEnum.RC2)]
        [InlineData(SymmetryCrypt.SymmetryProvEnum.Rijndael)]
        public void EachAlgorithmRoundTrips(SymmetryCrypt.SymmetryProvEnum algorithm)
        {
            var crypt = new SymmetryCrypt(algorithm);
            Assert.Equal("明文 text", crypt.DecryptString(crypt.EncryptString("明文 text")));
        }

        [Fact]
        public void DecryptStringOfNonBase64GivesEmpty()
        {
            Assert.Equal("", new SymmetryCrypt().DecryptString("not base64!"));
        }

        [Fact]
        public void ThirtyDayCodeRoundTrips()
        {
            var crypt = new SymmetryCrypt();
            string code = crypt.My_JiaMi("20261218-ABC");
            Assert.Matches("^[0-9A-F]{24}$", code);
            Assert.Equal("20261218-ABC", crypt.My_JieMi(code));
        }

        [Fact]
        public void Md5IsUpperHex()
        {
            // The standard MD5 test value of "abc", written in upper case.
            Assert.Equal("900150983CD24FB0D6963F7D28E17F72", SymmetryCrypt.MD5_Encrypt("abc"));
        }
    }
}
