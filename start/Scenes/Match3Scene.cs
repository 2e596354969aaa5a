namespace LastHero.Start
{
    // Scene "Match3Scene" as the host builds it. Not built yet: Match3SceneManager starts a level on its board
    // (Start loads Match3Config/NewConfig and hands a level to its IBoard), so the scene comes with the board.
    public static class Match3Scene
    {
        public static void Build()
        {
        }
    }
}
