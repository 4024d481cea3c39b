/*
 * Encrypts a sample string with a key, decrypts it with the same key, and prints FormatData's
 * output.
 */
using ZALLAFEN.Core.Engine.Utilities;

var secret = CryptFunctions.EncryptString("hello", "p4ss");
print(secret);
print(CryptFunctions.DecryptString(secret, "p4ss"));
print(Formatting.FormatData("nnsupp", "1234.5"));
