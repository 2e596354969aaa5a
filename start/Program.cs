/*
 * Each input line is split at its first space into a command and the rest, then dispatched to the
 * matching Game call. Malformed numbers, missing arguments and any ArgumentException are printed
 * and the loop goes on; other exceptions end the program. One frame runs after every line. The
 * game first advances three seconds before the help text appears. The loop ends on quit, at end of
 * input or when PlayerLoop.QuitRequested is set.
 */
using System;
using System.Globalization;
using UnityEngine;

namespace LastHero.Start
{
    // Starts the game against the config service (argument 1, default http://127.0.0.1:8080/config/user/1.0/)
    // and reads the player's commands from standard input.
    public static class Program
    {
        const string Help = "commands: tap NAME [N] | press X Y | move X Y | release X Y | scroll DELTA | wait SECONDS | show | quit";

        public static int Main(string[] args)
        {
            var configUrl = args.Length > 0 ? args[0] : "http://127.0.0.1:8080/config/user/1.0/";
            var game = Game.Boot(configUrl, args.Length > 1 ? args[1] : null);
            game.Wait(3);
            Console.WriteLine(Help);
            string line;
            while (!PlayerLoop.QuitRequested && (line = Console.ReadLine()) != null)
            {
                // Splits at most once, so "tap Ok Button 2" gives "tap" and "Ok Button 2".
                var words = line.Trim().Split(' ', 2);
                try
                {
                    switch (words[0])
                    {
                        case "tap": Tap(game, words[1]); break;
                        case "press": game.Press(X(words), Y(words)); break;
                        case "move": game.Move(X(words), Y(words)); break;
                        case "release": game.Release(X(words), Y(words)); break;
                        case "scroll": game.Scroll(float.Parse(words[1], CultureInfo.InvariantCulture)); break;
                        case "wait": game.Wait(float.Parse(words[1], CultureInfo.InvariantCulture)); break;
                        case "show": Console.Write(game.Screen()); break;
                        case "quit": return 0;
                        // An empty line only advances one frame.
                        case "": break;
                        default: Console.WriteLine(Help); break;
                    }
                }
                catch (Exception e) when (e is ArgumentException || e is FormatException || e is IndexOutOfRangeException)
                {
                    Console.WriteLine(e.Message);
                }
                // Runs after every line, failed ones included, so the game moves on between
                // commands.
                game.Frames(1);
            }
            return 0;
        }

        // "NAME N" taps the Nth of that name; a name may hold spaces.
        static void Tap(Game game, string what)
        {
            var last = what.LastIndexOf(' ');
            // "Ok Button 2" taps the second "Ok Button", while "Ok Button" has no numeric last
            // word and taps by the whole name. A name whose last word is a number is always read
            // as name plus index.
            if (last > 0 && int.TryParse(what.Substring(last + 1), out var n))
            {
                game.Tap(what.Substring(0, last), n);
            }
            else
            {
                game.Tap(what);
            }
        }

        static float X(string[] words)
        {
            // X takes the first word after the command; with two spaces between numbers the empty
            // word throws FormatException, which Main catches.
            return float.Parse(words[1].Split(' ')[0], CultureInfo.InvariantCulture);
        }

        static float Y(string[] words)
        {
            // A missing second number throws IndexOutOfRangeException, which Main prints.
            return float.Parse(words[1].Split(' ')[1], CultureInfo.InvariantCulture);
        }
    }
}
