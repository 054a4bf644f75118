using Microsoft.Xna.Framework;

namespace MineSweeperChaos
{
    /// <summary>
    /// One cell of the board. value holds the count of neighbouring mines (0..8), one of the
    /// negative mine values below, or a dug number as value * -10.
    /// </summary>
    public class FieldBlock
    {
        public enum FIELD_STATE { OPEN, CLOSE, FLAG };

        public const int FIELD_VALUE_NOTHING = 0;
        // The mine values are negative and stay clear of the dug numbers, -10 to -80.
        public const int FIELD_VALUE_MINE = -1;
        public const int FIELD_VALUE_MINE_BAKUHATUATOTI = -2;
        public const int FIELD_VALUE_MINE_MISS = -3;
        public const int FIELD_VALUE_MINE_SELECTED = -4;

        /// <summary>
        /// The tint of a dug number, indexed by the number minus one.
        /// </summary>
        public static Color[] numberColor = new Color[] {
            Color.Blue, Color.Green, Color.Red, Color.Navy,
            Color.Maroon, Color.Teal, Color.Black, Color.Gray };

        public FIELD_STATE state;
        public int value;
        public Color color;

        public void init()
        {
            state = FIELD_STATE.CLOSE;
            value = FIELD_VALUE_NOTHING;
            color = Color.White;
        }

        public void increment()
        {
            value++;
        }
    }
}
