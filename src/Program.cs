using System;

namespace Coral
{
#if WINDOWS || XBOX
    static class Program
    {
        public static CoralGame game = new CoralGame();

        static void Main(string[] args)
        {
            try
            {
                game.Run();
            }
            catch (Exception e)
            {
                game.Dispose();
                game = null;
                ExceptionGame newGame = new ExceptionGame(e);
                newGame.Run();
            }
            finally
            {
#if XBOX
                if (Global.threaded)
                {
                    Global.particleThread.Abort();
                    Global.tailThread.Abort();
                }
#endif
            }
        }
    }
#endif
}
