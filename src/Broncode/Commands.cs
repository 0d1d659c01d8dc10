/*
 * Three Jotunn console commands each start a SchipTest coroutine. Each command first checks
 * SchipTest.Bezig and only reports a message while it is set. warship_all passes the console
 * arguments to Alles, warship_test passes them to Voer, and warship_film starts Film without
 * arguments. The coroutines run on the plugin instance, so that object has to exist when a command
 * is typed.
 */
using Jotunn.Entities;

namespace Drakenschip
{
    internal class AllesCommando : ConsoleCommand
    {
        public override string Name => "warship_all";
        public override string Help => "Puts a Warship in the water, takes photos, sails around and films – all in one go (\"keep\" = leave the ship)";
        public override void Run(string[] args)
        {
            if (SchipTest.Bezig)
            {
                SchipTest.Meld("A test is already running.");
                return;
            }
            // The arguments are passed on unchanged, so any words after the command name reach
            // Alles.
            DrakenschipPlugin.Instance.StartCoroutine(SchipTest.Alles(args));
        }
    }

    internal class TestCommando : ConsoleCommand
    {
        public override string Name => "warship_test";
        public override string Help => "Puts a Warship in the water and takes test images automatically (to track down flickering)";
        public override void Run(string[] args)
        {
            if (SchipTest.Bezig)
            {
                SchipTest.Meld("The test is already running.");
                return;
            }
            DrakenschipPlugin.Instance.StartCoroutine(SchipTest.Voer(args));
        }
    }

    internal class FilmCommando : ConsoleCommand
    {
        public override string Name => "warship_film";
        public override string Help => "Sails a Warship and films it frame by frame (to track down flickering)";
        public override void Run(string[] args)
        {
            if (SchipTest.Bezig)
            {
                SchipTest.Meld("A test is already running.");
                return;
            }
            // Film takes no arguments, so anything typed after warship_film is ignored.
            DrakenschipPlugin.Instance.StartCoroutine(SchipTest.Film());
        }
    }
}
