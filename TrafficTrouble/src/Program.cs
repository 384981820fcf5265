namespace TrafficTrouble
{
    /// <summary>
    /// Starts the game, with the mouse standing in for the phone's touch screen.
    /// </summary>
    public static class Program
    {
        static void Main()
        {
            // Added before Run, so the component is in place when the game starts.
            using (Game game = new Game())
            {
                game.Components.Add(new MouseTouchScreen(game));
                game.Run();
            }
        }
    }
}
