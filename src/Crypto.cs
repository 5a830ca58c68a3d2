/*
 * Hides and restores byte data by XORing each byte with one key table and rotating its bits by an
 * amount taken from a second table, both indexed by a counter that cycles through the key length.
 * Encrypt and EncryptAndSave run a fresh encrypting transform over a whole array. Decrypt undoes
 * it in place, and DecryptWithStream undoes it lazily as a read-only stream is read. Each new
 * transform starts its counter at zero, so encrypted data must be decrypted from its first byte,
 * and the stream moves the counter whenever its position moves.
 */
using UnityEngine;
using System.Security.Cryptography;
using System.IO;
using System;

public class Crypto
{
    // Placeholder key material; the real values are supplied separately.
    static private byte[] kKey1 = new byte[32];
    /// <summary>
    /// Both tables must have the same length, because the counter wraps at kKey1's length but also
    /// indexes kKey2.
    /// </summary>
    static private byte[] kKey2 = new byte[32];

    private class BigMapCryptoTransform : ICryptoTransform
    {
        /// <summary>
        /// Key index for the next byte. It advances once per byte and wraps to 0 at the key length,
        /// so byte n of the data uses index n mod the key length.
        /// </summary>
        long current;
        bool encrypt;

        public BigMapCryptoTransform(bool encrypt_)
        {
            encrypt = encrypt_;
        }

        public bool CanReuseTransform
        {
            get { return false; }
        }

        public bool CanTransformMultipleBlocks
        {
            get { return false; }
        }

        public int InputBlockSize
        {
            get { return 1024; }
        }

        public int OutputBlockSize
        {
            get { return 1024; }
        }

        public int TransformBlock(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset)
        {
            if (encrypt)
                for (int i = 0; i < inputCount; ++i)
                {
                    byte data = inputBuffer[inputOffset + i];
                    byte shift = kKey2[current];
                    data ^= kKey1[current];
                    // Rotates left by the shift. For example, 0x81 with shift 1 gives (0x102 |
                    // 0x01) cast to byte, which is 0x03.
                    data = (byte)((data << shift) | (data >> (8 - shift)));

                    outputBuffer[outputOffset + i] = data;

                    ++current;
                    if (current >= kKey1.Length)
                        current = 0;
                }
            else
                for (int i = 0; i < inputCount; ++i)
                {
                    byte data = inputBuffer[inputOffset + i];
                    byte shift = kKey2[current];
                    // Undoes the encrypt steps in reverse order: it rotates right by the same
                    // shift and then XORs. For example, 0x03 with shift 1 returns to 0x81.
                    data = (byte)((data >> shift) | (data << (8 - shift)));
                    data ^= kKey1[current];

                    outputBuffer[outputOffset + i] = data;

                    ++current;
                    if (current >= kKey1.Length)
                        current = 0;
                }

            return inputCount;
        }

        /// <summary>
        /// Does not reset the counter, so a later call on the same transform continues in the key
        /// where this one stopped.
        /// </summary>
        public byte[] TransformFinalBlock(byte[] inputBuffer, int inputOffset, int inputCount)
        {
            byte[] bytes = new byte[inputCount];
            TransformBlock(inputBuffer, inputOffset, inputCount, bytes, 0);
            return bytes;
        }

        public void Dispose()
        {
            // Resetting the counter makes the object start again from the first key byte.
            current = 0;
        }

        public void Seek(long delta)
        {
            current += delta;
            if (current < 0)
                current = (kKey1.Length - (-current % kKey1.Length)) % kKey1.Length;
            else
                current = current % kKey1.Length;
        }
    }

    private class BigMapCryptoStream : Stream
    {
        Stream stream;
        BigMapCryptoTransform transform;

        public BigMapCryptoStream(Stream stream_, bool encrypt)
        {
            stream = stream_;
            transform = new BigMapCryptoTransform(encrypt);

        }

        public override bool CanRead
        {
            get { return true; }
        }

        public override bool CanSeek
        {
            get { return true; }
        }

        public override bool CanTimeout
        {
            get { return false; }
        }

        public override bool CanWrite
        {
            get { return false; }
        }

        public override long Length
        {
            get { return stream.Length; }
        }

        public override long Position
        {
            get
            {
                return stream.Position;
            }
            set
            {
                // Only the relative move is applied to the key index. This keeps it matched to the
                // file position only if the wrapped stream was at position 0 when the transform
                // was created.
                long oldPosition = stream.Position;
                stream.Position = value;
                transform.Seek(value - oldPosition);
            }
        }


        public override void Flush()
        {
            stream.Flush();
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            // Decrypts in place only the bytes actually read, so a short read near the end
            // advances the counter by exactly that amount.
            int read = stream.Read(buffer, offset, count);
            transform.TransformBlock(buffer, offset, read, buffer, offset);
            return read;
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            // Reads the position before seeking, so only the difference moves the key index.
            long oldPosition = Position;
            long newPosition = stream.Seek(offset, origin);
            transform.Seek(newPosition - oldPosition);
            return newPosition;
        }

        public override void SetLength(long value)
        {
            stream.SetLength(value);
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            // The stream is decrypt-only, so writing is rejected.
            throw new NotSupportedException();
        }

        protected override void Dispose(bool disposing)
        {
            // This stream owns the wrapped stream, so disposing it also closes the file opened by
            // DecryptWithStream.
            if (disposing)
                stream.Dispose();
            base.Dispose(disposing);
        }
    }

    static private ICryptoTransform BuildEncryptor()
    {
        return new BigMapCryptoTransform(true);
    }

    static private ICryptoTransform BuildDecryptor()
    {
        return new BigMapCryptoTransform(false);
    }

    static public string GetHeightmapExtension(bool useEncryption)
    {
        return useEncryption ? "cbytes" : "bytes";
    }

    static public string GetTextureExtension(bool useEncryption)
    {
        return useEncryption ? "cbundle" : "unity3d";
    }

    static public string GetCryptedExtension(string originalExtension)
    {
        // These extensions include the leading dot, unlike the strings returned by the two methods
        // above.
        if (originalExtension == ".bytes")
            return ".cbytes";
        if (originalExtension == ".unity3d")
            return ".cbundle";

        Debug.LogError("Cannot find cryptable file extension. Using original.");

        return originalExtension;
    }

    static public byte[] Encrypt(byte[] bytes)
    {
        ICryptoTransform encryptor = BuildEncryptor();

        // TransformFinalBlock writes into a new array, leaving the caller's input unchanged,
        // unlike Decrypt.
        return encryptor.TransformFinalBlock(bytes, 0, bytes.Length);
    }

    static public void Decrypt(byte[] bytes)
    {
        BigMapCryptoTransform decryptor = new BigMapCryptoTransform(false);
        // Overwrites the caller's array with the decrypted bytes.
        decryptor.TransformBlock(bytes, 0, bytes.Length, bytes, 0);
    }

    static public Stream DecryptWithStream(string filePath)
    {
        // The caller must dispose the returned stream to release the file.
        FileStream fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read);

        return new BigMapCryptoStream(fileStream, false);
    }

    static public void EncryptAndSave(string filePath, string outputPath)
    {
        byte[] contents = File.ReadAllBytes(filePath);

        byte[] encrypted = Encrypt(contents);

        File.WriteAllBytes(outputPath, encrypted);
    }

    static public bool ByteArraysEqual(byte[] b1, byte[] b2)
    {
        // The same reference, including both being null, counts as equal without any logging.
        if (b1 == b2) return true;
        if (b1 == null || b2 == null)
        {
            Debug.LogWarning("nulls: " + (b1 == null) + ", " + (b2 == null));
            return false;
        }          
        if (b1.Length != b2.Length) 
        {
            Debug.LogWarning("unequal lengths");
            return false;
        }
        for (int i=0; i < b1.Length; ++i) {
            if (b1[i] != b2[i]) 
            {
                return false;
            }
        }
        // Reached only after every element has matched.
        Debug.LogWarning("Deep check performed");
        return true;
    }
}
