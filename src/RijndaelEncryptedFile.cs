/*
 * Stores one string in a file encrypted with Rijndael. The key and IV come from a caller-supplied
 * string mixed into fixed base arrays. Save and Read rebuild the same key and IV on every call, so
 * any instance with the same path and scrambler reads what another wrote. BinaryWriter and
 * BinaryReader add and read a length prefix around the string.
 */
using System;
using System.Security.Cryptography;
using System.IO;

public class RijndaelEncryptedFile
{
    private string path;
    private string keyScrambler;

    /// <summary>
    /// Their lengths set the output sizes: 32 bytes for the key and 16 for the IV, which matches
    /// the 128-bit block size Rijndael.Create uses.
    /// </summary>
    private static readonly byte[] _keyBase = new byte[32];
    private static readonly byte[] _ivBase = new byte[16];

    public static void Delete(string path)
    {
        File.Delete(path);
    }

    public RijndaelEncryptedFile(string path, string keyScrambler)
    {
        if (string.IsNullOrEmpty(path))
        {
            throw new ArgumentException("path must not be Null or Empty.");
        }
    
        // An empty scrambler would make ComputeKey take a modulo by zero.
        if (string.IsNullOrEmpty(keyScrambler))
        {
            throw new ArgumentException("keyScrambler must not be Null or Empty.");
        }
    
        this.path = path;
        this.keyScrambler = keyScrambler;
    }

    public void Delete()
    {
        Delete(path);
    }

    public void Save(string data)
    {
        byte[] key = ComputeKey(_keyBase);
        byte[] iv = ComputeKey(_ivBase);

        using (var rijndael = Rijndael.Create())
        {
            rijndael.Key = key;
            rijndael.IV = iv;

            ICryptoTransform encryptor = rijndael.CreateEncryptor(rijndael.Key, rijndael.IV);

            // File.Create overwrites any existing file. Disposing the writer, then the crypto
            // stream, then the file writes the final padded block before the file closes.
            using (FileStream fileStream = File.Create(path))
            {
                using (CryptoStream cryptoStream = new CryptoStream(fileStream, encryptor, CryptoStreamMode.Write))
                {
                    using (BinaryWriter writer = new BinaryWriter(cryptoStream))
                    {
                        writer.Write(data);
                    }
                }
            }
        }
    }

    public string Read()
    {
        string data = null;

        // A missing file gives null rather than an exception. A wrong key or a damaged file can
        // throw from the decryptor or the reader.
        if (File.Exists(path))
        {
            byte[] key = ComputeKey(_keyBase);
            byte[] iv = ComputeKey(_ivBase);

            using (var rijndael = Rijndael.Create())
            {
                rijndael.Key = key;
                rijndael.IV = iv;

                ICryptoTransform decryptor = rijndael.CreateDecryptor(rijndael.Key, rijndael.IV);

                using (FileStream fileStream = File.Open(path, FileMode.Open))
                {
                    using (CryptoStream cryptoStream = new CryptoStream(fileStream, decryptor, CryptoStreamMode.Read))
                    {
                        using (BinaryReader reader = new BinaryReader(cryptoStream))
                        {
                            data = reader.ReadString();
                        }
                    }
                }
            }
        }

        return data;
    }

    public bool TryRead(out string data)
    {
        data = Read();
        // False for a missing file and for an empty saved string.
        return !string.IsNullOrEmpty(data);
    }

    private byte[] ComputeKey(byte[] keyBase)
    {
        byte[] keyScramblerBytes = System.Text.Encoding.UTF8.GetBytes(keyScrambler);
        var key = new byte[keyBase.Length];

        for (int i = 0; i < key.Length; i++)
        {
            // Each base byte is XORed with the scrambler bytes cycled by index. With a three-byte
            // scrambler, bytes 0, 3 and 6 all use its first byte.
            key[i] = (byte)((keyBase[i % keyBase.Length] ^ keyScramblerBytes[i % keyScramblerBytes.Length]) & 0xFF);
        }

        return key;
    }
}
