/*
 * Checks that CardMem bytes only decode under the card number they were encoded for, and that a
 * non-UInt32 number gives check 0.
 */
using Xunit;

namespace ClientConfig.Tests
{
    public class CardMemTests
    {
        [Fact]
        public void BytesOfOneCardAreRefusedUnderAnotherCardNumber()
        {
            CardMem card = new CardMem("KEY", "alice", "pw", "CORP");
            byte[] bytes = card.ToBytes(card.GetCardUIDCheck("12345678"));

            CardMem read = new CardMem(0);
            // The failing decode gets a copy, so the second decode reads the bytes as ToBytes made
            // them.
            Assert.False(read.DecodeAllBytes((byte[])bytes.Clone(), read.GetCardUIDCheck("12345679")));
            Assert.True(read.DecodeAllBytes(bytes, read.GetCardUIDCheck("12345678")));
        }

        [Fact]
        public void CardNumberThatIsNoUInt32HasCheckZero()
        {
            Assert.Equal(0, new CardMem(0).GetCardUIDCheck("A1B2"));
        }
    }
}
