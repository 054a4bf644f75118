/*
 * Runs the game until it exits, then disposes it.
 */
namespace MineSweeperChaos
{
    public static class Program
    {
        public static void Main()
        {
            using (Game1 game = new Game1())
            {
                game.Run();
            }
        }
    }
}
