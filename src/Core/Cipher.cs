namespace Core
{
    /// <summary>
    /// Symmetric XOR cipher: each byte is combined with the key byte at its position (offset by the start index), so
    /// encrypting and decrypting are the same. Works on the given array in place and returns it.
    /// </summary>
    public class Cipher
    {
        private readonly byte[] m_key;

        public Cipher(byte[] key)
        {
            m_key = key;
        }

        public byte[] EncryptBytes(byte[] data, int keyOffset)
        {
            // An empty key leaves the data unchanged, which also avoids a modulo by zero below.
            if (m_key.Length == 0) return data;
            for (int i = 0; i < data.Length; i++)
            {
                // With a 24-byte key and offset 5, byte 0 uses key byte 5 and byte 19 wraps to key
                // byte 0.
                data[i] ^= m_key[(i + keyOffset) % m_key.Length];
            }
            return data;
        }

        public byte[] DecryptBytes(byte[] data, int keyOffset)
        {
            return EncryptBytes(data, keyOffset);
        }
    }
}
