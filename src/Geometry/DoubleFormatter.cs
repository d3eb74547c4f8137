/*
 * Turns a double into its exact decimal expansion, without exponent notation or rounding. It
 * splits the IEEE 754 bits into an integer mantissa and a power of two, then scales that with
 * digit-array arithmetic. A negative power of two n is handled as multiplying by 5^n and moving
 * the decimal point n places, since 2^-n = 5^n/10^n.
 */
using System;
using System.Globalization;
using System.Resources;

namespace Geometry
{
    // custom string Utils
	public class DoubleFormatter
	{
        #region double to string replacement for float

        /// <summary>
        /// Trace for 0.5: the stored exponent is 1022 and the fraction is 0, so the mantissa is
        /// 2^52 and the exponent is -53. Stripping trailing zero bits leaves 1 and -1. Multiplying
        /// by 5 and shifting one place gives "0.5".
        /// </summary>
        public static string ToDecimalString(double d)
        {
            if (Double.IsPositiveInfinity(d))
                return "+Infinity";
            if (Double.IsNegativeInfinity(d))
                return "-Infinity";
            if (Double.IsNaN(d))
                return "NaN";

            long bits = BitConverter.DoubleToInt64Bits(d);
            // The sign bit is the top bit of the long, so a negative double gives a negative bit
            // pattern.
            bool negative = (bits < 0);
            int exponent = (int)((bits >> 52) & 0x7ffL);
            long mantissa = bits & 0xfffffffffffffL;

            // A stored exponent of 0 is a subnormal: it has no implicit leading 1 and uses an
            // effective exponent of 1.
            if (exponent == 0)
            {
                exponent++;
            }
            else
            {
                mantissa = mantissa | (1L << 52);
            }

            // 1075 is the bias of 1023 plus the 52 fraction bits, so the value equals mantissa *
            // 2^exponent.
            exponent -= 1075;
            // Both +0 and -0 reach here and return "0" without a sign.
            if (mantissa == 0)
            {
                return "0";
            }
            // Dropping trailing zero bits cuts down the digit multiplications. The loop ends
            // because the mantissa is nonzero here.
            while ((mantissa & 1) == 0)
            {
                exponent++;
                mantissa >>= 1;
            }

            DecimalDigits current = new DecimalDigits(mantissa);
            if (exponent < 0)
            {
                for (int i = 0; i < -exponent; i++)
                    current.Multiply(5);
                current.ShiftDecimal(-exponent);
            }
            else
            {
                for (int i = 0; i < exponent; i++)
                    current.Multiply(2);
            }

            if (negative)
                return "-" + current.ToString();
            else
                return current.ToString();
        }

        /// <summary>
        /// Holds decimal digits with the most significant first. _decimalPoint counts the digits to
        /// the right of the point, and a negative value means that many trailing zeros are not
        /// stored.
        /// </summary>
        class DecimalDigits
        {
            int _decimalPoint;
            byte[] number;

            public DecimalDigits(long value)
            {
                string valueString = value.ToString(CultureInfo.InvariantCulture);
                number = new byte[valueString.Length];
                for (int i = 0; i < valueString.Length; i++)
                    number[i] = (byte)(valueString[i] - '0');
                Normalize();
            }

            public override string ToString()
            {
                char[] answerChars = new char[number.Length];
                for (int i = 0; i < number.Length; i++)
                    answerChars[i] = (char)(number[i] + '0');
                if (_decimalPoint == 0)
                {
                    return new String(answerChars);
                }
                else if (_decimalPoint < 0)
                {
                    return new String(answerChars) + new string('0', -_decimalPoint);
                }
                else if (_decimalPoint >= answerChars.Length)
                {
                        // Example: the digits [5] with _decimalPoint 3 give "0.005".
                        return "0." + new string('0', _decimalPoint - answerChars.Length) + new string(answerChars);
                }
                else
                {
                    return new String(answerChars, 0, answerChars.Length - _decimalPoint) +
                        "." + new String(answerChars, answerChars.Length - _decimalPoint, _decimalPoint);
                }
            }
            /// <summary>
            /// Multiplies by a small integer using schoolbook multiplication, right to left, with
            /// the array one slot longer for the final carry. With a multiplier of 9 or less, each
            /// carry stays a single digit.
            /// </summary>
            internal void Multiply(int value)
            {
                byte[] newArray = new byte[number.Length + 1];
                for (int i = number.Length - 1; i >= 0; i--)
                {
                    int full = number[i] * value + newArray[i + 1];
                    newArray[i] = (byte)(full / 10);
                    newArray[i + 1] = (byte)(full % 10);
                }

                // When there is no carry out, the leading zero is dropped by copying back into the
                // existing array of the same length.
                if (newArray[0] != 0)
                    number = newArray;
                else
                    Array.Copy(newArray, 1, number, 0, number.Length); //Remove first empty digit

                Normalize();
            }
            /// <summary>
            /// Trims leading and trailing zeros. Removing trailing zeros lowers _decimalPoint by
            /// their count, so the value stays the same; for example, [1,2,0,0] with point 0
            /// becomes [1,2] with point -2 and prints as "1200".
            /// </summary>
            internal void Normalize()
            {
                int firstNotNull = 0;
                for (; firstNotNull < number.Length; firstNotNull++)
                {
                    if (number[firstNotNull] != 0)
                        break;
                }

                int lastNotNull = number.Length - 1;
                for (; lastNotNull >= 0; lastNotNull--)
                {
                    if (number[lastNotNull] != 0)
                        break;
                }

                if (firstNotNull == 0 && lastNotNull == number.Length - 1)
                    return;

                byte[] newArray = new byte[lastNotNull - firstNotNull + 1];
                for (int i = 0; i < newArray.Length; i++)
                    newArray[i] = number[i + firstNotNull];

                _decimalPoint -= (number.Length - (lastNotNull + 1));
                number = newArray;
            }
            internal void ShiftDecimal(int value)
            {
                _decimalPoint += value;
            }
        }
        #endregion
    }
}
