/*
 * Integer selectors for string encodings, numbered 0 to 12, plus two high-bit modifiers. NOCRLF
 * fits in an int, but NOCR is 0x80000000, which is above int.MaxValue, so it is declared uint.
 * CreateRequest and InstallCertificate pass CERTENROLLLib.EncodingType members instead of these
 * ints.
 */
namespace Evnetra.PKI.Signer.Cryptography.Net
{
    public static class Encoding
    {
        public const int XCN_CRYPT_STRING_BASE64HEADER = 0;
        public const int XCN_CRYPT_STRING_BASE64 = 1;
        public const int XCN_CRYPT_STRING_BINARY = 2;
        public const int XCN_CRYPT_STRING_BASE64REQUESTHEADER = 3;
        public const int XCN_CRYPT_STRING_HEX = 4;
        public const int XCN_CRYPT_STRING_HEXASCII = 5;
        public const int XCN_CRYPT_STRING_BASE64_ANY = 6;
        public const int XCN_CRYPT_STRING_ANY = 7;
        public const int XCN_CRYPT_STRING_HEX_ANY = 8;
        public const int XCN_CRYPT_STRING_BASE64X509CRLHEADER = 9;
        public const int XCN_CRYPT_STRING_HEXADDR = 10;
        public const int XCN_CRYPT_STRING_HEXASCIIADDR = 11;
        public const int XCN_CRYPT_STRING_HEXRAW = 12;
        public const int XCN_CRYPT_STRING_NOCRLF = 0x40000000;
        public const uint XCN_CRYPT_STRING_NOCR = 0x80000000;

    }
}
