using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Text;
using System.Threading;

using PatternLibrary;
using GoUtils;

namespace FusekiBot
{

    /// <summary>
    /// Go Text Protocol engine.
    /// </summary>
    public class GtpEngine
    {
        static readonly string GtpSuccess = "= ";
        static readonly string GtpFail = "? ";
        static readonly string GtpPass = "PASS";

        enum Color
        {
            black, white
        }

        delegate string Command(string arg);

        /// <summary>
        /// The size of the board.
        /// </summary>
        public int BoardSize;

        /// <summary>
        /// The command list the GTP engine mpas commands to.
        /// </summary>
        Dictionary<string, Command> commandList = new Dictionary<string, Command>();

        /// <summary>
        /// The command list used by gogui-analyze_commands
        /// </summary>
        List<string> analyzeCommands = new List<string>();


        /// <summary>
        /// Whether the GTP engine is quitting... 
        /// </summary>
        bool quit = false;

        /// <summary>
        /// The list of buffered commands being executed.
        /// </summary>
        List<string> cmdList = new List<string>();


        private Thread workerThread;

        private PatternMatcher pm;
        private Board board;


        /// <summary>
        /// Make a GTP engine.
        /// </summary>
        /// <param name="fileName">The name of the database file.</param>
        /// <param name="boardSize">The size of the board.</param>
		public GtpEngine(string fileName, int boardSize)
		{
			// Loads the pattern database first, so a load failure reaches the catch in Main before
			// any command is read.
			Initialize(fileName, boardSize);
		}
		
		private void Initialize(string fileName, int boardSize)
		{
            // Load pattern database.
            pm = new PatternMatcher(fileName, boardSize);
            pm.Load();

            BoardSize = boardSize;
            board = new Board(BoardSize);

            // Add commands.
            commandList["protocol_version"] = ProtocolVersion;
            commandList["name"] = Name;
            commandList["version"] = Version;
            commandList["known_command"] = KnownCommand;
            commandList["list_commands"] = ListCommands;

            commandList["quit"] = Quit;
            commandList["boardsize"] = Boardsize;
            commandList["clear_board"] = ClearBoard;
            commandList["komi"] = Komi;
            commandList["play"] = Play;
            commandList["genmove"] = Genmove;

            // GoGui asks for this list to show the analyze entry registered just below.
            commandList["gogui-analyze_commands"] = gogui_analyze_commands;

            commandList["fb-info"] = fb_Info;

            // Format is type/label/command: "gfx" output is drawn on the board, and "fb-info" must
            // match the key registered above.
            analyzeCommands.Add("gfx/Show Information/fb-info");
        }

         private void SafeCmdListAdd(string cmd)
        {
            lock(cmdList)
            {
                cmdList.Add(cmd);

                // Wakes the worker if it waits for a command; a running worker reads the list on
                // its next pass.
                Monitor.Pulse(cmdList);
            }
        }
        /// <summary>
        /// Called only after a command's reply is written, so the head of the list is the command
        /// being run until it finishes.
        /// </summary>
        private bool SafeCmdListRemoveFirst()
        {
            lock(cmdList)
            {
                if (cmdList.Count > 0)
                {
                    cmdList.RemoveAt(0);
                    return true;
                }

            }
            return false;
        }

        /// <summary>
        /// Reads without removing, so AddCommand sees a non-empty list and a later line cannot be
        /// skipped.
        /// </summary>
        private string SafeCmdListGetFirst()
        {
            lock (cmdList)
            {
                if (cmdList.Count > 0)
                {
                    return cmdList[0];
                }
            }
            return null;
        }



        /// <summary>
        /// Add command to the engine for exezution.
        /// </summary>
        /// <param name="input"></param>
        public void AddCommand(string input)
        {
            //Append input to commandList.
            SafeCmdListAdd(input);

            /*
             * Starts a new thread if there isn't
             * any active thread.
             * SafeCmdListAdd wakes the thread if it waits.
             */

            if(workerThread == null)
                workerThread = new Thread(ExecuteFirstCommand);

            // Get thread's state.
            System.Threading.ThreadState state = workerThread.ThreadState;

            // Only the first command starts the thread.
            if(state == System.Threading.ThreadState.Unstarted)
                workerThread.Start();
        }


        /// <summary>
        /// Execute the first command in the cmdList
        /// recursively until the list is empty.
        /// </summary>
        private void ExecuteFirstCommand()
        {
            // Runs until quit calls Environment.Exit; commands run one at a time in arrival order.
            while(true)
            {
				// Go to sleep if there are no commands left to execute.
				lock (cmdList)
				{
					// Waits until SafeCmdListAdd pulses. The list is checked and the wait begun
					// under the lock that the pulse is sent under, so the wake-up is not lost.
					if (cmdList.Count == 0)
					{
						Monitor.Wait(cmdList);
					}
				}
				
                string input;

                if((input = SafeCmdListGetFirst())!=null)
                {
                    // Group 1 is an optional numeric id, group 2 a name that may hold one hyphen
                    // (e.g. "fb-info"), and group 3 the rest as arguments. For "12 play b d4": id
                    // 12, name "play", args "b d4".
                    Regex reg = new Regex(@"^(\d*\s*)?(\w*-?\w*\s*)(.*)?");
                    Match m = reg.Match(input);

                    Group g1 = m.Groups[1];
                    Group g2 = m.Groups[2];
                    Group g3 = m.Groups[3];

                    int? id = null;

                    // Get id if it exists.
                    if(!String.IsNullOrEmpty(g1.Value))
                    {
                        // A digit run too long for Int32 throws here on the worker thread, which
                        // has no handler.
                        id = Convert.ToInt32(g1.Value);
                    }

                    // Get command arguments.
                    string commandArg = "";
                    if(!String.IsNullOrEmpty(g3.Value))
                    {
                        commandArg = g3.Value;
                    }

                    // Get command.
                    string commandName = g2.Value.Trim();

                    // Execute command.
                    // Check if command exists.
                    string output;
                    if(commandList.ContainsKey(commandName))
                    {
                        Command cmd = commandList[commandName];

                        // Handlers return the full reply including "= " or "? "; the parsed id is
                        // added below.
                        try
                        {
                            output = cmd(commandArg);
                        }
                        catch (Exception ex)
                        {
                            // A handler that throws answers "? " and its message.
                            output = GtpFail + ex.Message;
                        }
                    }
                    else
                    {
                        // Command doesn't exists.
                        output = GtpFail + "unknown command";
                    }

                    // GTP puts the id, when there is one, right after "=" or "?": "=12 ".
                    if(id != null)
                        output = output.Substring(0, 1) + id + output.Substring(1);

						
                    // GTP ends every response with an empty line.
                    Console.Write(output + "\n\n");
                    
                    // The quit reply is written first so the controller receives its
                    // acknowledgement before the process exits.
                    if(quit)
                    {
                        // Quit.
						Environment.Exit(0);
                    }

					SafeCmdListRemoveFirst();
                }

            } // End loop.

			// Exit running program.
			Environment.Exit(0);
        }


		/// <summary>
		/// Expects "&lt;color&gt; &lt;vertex&gt;"; x and y are zero-based with y counted from the
		/// bottom, and pass is (-1, -1).
		/// </summary>
		private void ParseMove(string arguments, out Color c, out int x, out int y)
		{
			int indexOfFirstSpace = arguments.IndexOf(' ');

			
			if(indexOfFirstSpace != -1 && indexOfFirstSpace > 0)
			{
				string color = arguments.Substring(0, indexOfFirstSpace);

				c = ParseColor(color);
				
				string position = arguments.Substring(indexOfFirstSpace + 1);

				if((position.ToLower() == "pass"))
				{
					x = y = -1;
				}
				else if(position.Length >= 2)
				{
					position = position.ToLower();
					
					// 'a' becomes 0.
					x = position[0]-'a';

					// Correct for letter I.
					if (x >= 8)
						x -= 1;

					// Row number is 1-based in GTP: "d4" gives x=3, y=3.
					y = int.Parse(position.Substring(1))-1;
					
					// Check that the move is on the board.
					if(!(x >= 0 && x < 19 && y >= 0 && y <= 18))
						throw new Exception("bad input.");
					
				}
                else
					throw new Exception("bad input.");
                
			}
			else
				throw new Exception("oops.");
		}
		
		private Color ParseColor(string color)
		{
			Color c = Color.black;
			
			color = color.ToLower();
			
			if(color == "black" || color == "b")
				c = Color.black;
			else if(color == "white" || color == "w")
				c = Color.white;
			else
			{
				Debug.Assert(false);
				throw new Exception("bad color");
			}
			
			return c;
		}
			
		  // -------------------------
        // GTP specific stuff below.
        // -------------------------

        private string ProtocolVersion(string arg)
        {
            // Version 1 = GTP 1998
            // Version 2 = GTP 2001
            return GtpSuccess + "2";
        }

        private string Name(string arg)
        {
            return GtpSuccess + "FusekiBot";
        }

        private string Version(string arg)
        {
            return GtpSuccess + "1.1";
        }

        private string KnownCommand(string arg)
        {
            return GtpSuccess + (commandList.ContainsKey(arg.Trim()) ? "true" : "false");
        }

        private string ListCommands(string arg)
        {
            StringBuilder sb = new StringBuilder();

            sb.Append(GtpSuccess);
            foreach(string cmd in commandList.Keys)
            {
                sb.Append(cmd + '\n');
            }

            // Removes only the trailing newline, which exists because the command list is never
            // empty.
            sb.Remove(sb.Length - 1, 1);    // Remove last '\n'.

            return sb.ToString();
        }

        private string gogui_analyze_commands(string arg)
        {
            StringBuilder sb = new StringBuilder();

            sb.Append(GtpSuccess);
            foreach (string cmd in analyzeCommands)
            {
                sb.Append(cmd + '\n');
            }

            // Relies on at least one analyze command; an empty list would make Remove throw.
            sb.Remove(sb.Length - 1, 1);    // Remove last '\n'.

            return sb.ToString();
        }

        private string Quit(string arg)
        {
            quit = true;

            return GtpSuccess;
        }

        private string Boardsize(string arg)
        {
            arg = arg.Trim();

            int s = int.Parse(arg);

            string res = "";
            // The board size is fixed when the engine starts; only the same size is accepted.
            if (s != BoardSize)
            {
                res = GtpFail + "unacceptable size";
            }
            else
            {
                res = GtpSuccess;
            }
            return res;
        }
        
        private string ClearBoard(string arg)
        {
            // Keeps the same size, so the pattern matcher built for that size still fits.
            board = new Board(BoardSize);
            return GtpSuccess;
        }

        private string Komi(string arg)
        {
            // Do nothing for Fusekibot.
            return GtpSuccess;
        }

        private string Play(string arg)
        {
            Color c;
			int x, y;
			
			ParseMove(arg, out c, out x, out y);
			
			if(!(x == -1 || y == -1))
			{
				// The board and matcher count y from the top, and GTP rows count from the bottom.
				y = BoardSize - 1 - y;
			}
			
			Stone s = new Stone(x, y, c == Color.black ? GoUtils.Color.Black : GoUtils.Color.White);
			
			board.AddStone(s);

            return GtpSuccess;
        }


        private string Genmove(string arg)
        {
            Color color = ParseColor(arg);
            GoUtils.Color stoneColor = color == Color.black ? GoUtils.Color.Black : GoUtils.Color.White;

			string move = "";

            // The first result is the move played. With no result the engine resigns.
            SearchResult[] sr = Search(stoneColor);

            if (sr != null && sr.Length > 0)
            {
                int x = sr[0].x;
                int y = sr[0].y;

                if (x == -1 && y == -1)
                {
                    move = GtpPass;
                }
                else
                {
                    // The stone is placed with the matcher's y before the flip, so the board
                    // matches what Play stores.
                    Stone s = new Stone(x, y, stoneColor);

                    board.AddStone(s);

                    // Mirror y-axis due to arrangement of axist in matcher.
                    y = BoardSize - 1 - y;

                    move = CoordinateComposantsToGtp(x, y);
                }
            }
            else
            {
                move = "resign";
            }

            return GtpSuccess + move;
        }

        private string fb_Info(string arg)
        {
            return GtpSuccess + moveInfo();
        }


        /// <summary>
        /// Returns percentage values of the different positions, 
        /// for the graphical board of gogui.
        /// </summary>
        /// <returns></returns>
        private string moveInfo()
        {
            string tmpString;

            SearchResult[] sr = Search();

            uint noOfGames = 0;

            if (sr != null && sr.Length > 0)
            {
                foreach (SearchResult r in sr)
                {
                    noOfGames += r.NoOfGames;
                }

                StringBuilder infoString = new StringBuilder();
                StringBuilder labelString = new StringBuilder();

                // The total is the sum over candidates, including any pass entries, which are not
                // labeled.
                infoString.Append(String.Format("TEXT Position found in {0} game(s).\n", noOfGames));
                



                for (int i = 0; i < sr.Length; i++)
                {
                    SearchResult r = sr[i];

                    int sx = r.x;
                    int sy = r.y;

                    if (sx != -1 && sy != -1)
                    {
                        sy = BoardSize - 1 - sy;

                        string coord = CoordinateComposantsToGtp(sx, sy);
                        // Candidates get labels A, B, C in result order.
                        string letter = String.Format("{0}", (char)(i + 'A'));

                        labelString.Append(String.Format("LABEL {0} {1}\n", coord, letter));
                        // Win percentage counts only games with a known winner, e.g. 30 wins of 40
                        // decided gives 75. With zero decided games it shows "?".
                        infoString.Append(String.Format("TEXT {0} {1,3}% Win. {2,6} games.\n", letter, r.NoOfGamesWithWinner == 0 ? "?" : ((int)(((float)r.NoOfWins / r.NoOfGamesWithWinner) * 100.0f)).ToString(), r.NoOfGames));
                    }
                    
                }

                // Removes the final newline.
                infoString.Remove(infoString.Length - 1, 1);

                tmpString = labelString.ToString() + infoString.ToString();
            }
            else
            {
                tmpString = "TEXT Position " +
                            "\nTEXT not " +
                            "\nTEXT found";
            }
            
            return tmpString;
        }


        /// <summary>
        /// Search database for patterns matching the current board.
        /// </summary>
        /// <param name="color">The side to move; null infers it from the last move.</param>
        /// <returns></returns>
		private SearchResult[] Search(GoUtils.Color? color = null)
		{
            string black, white;

            board.GetStonesAsSgfCoords(out black, out white);
            
            // Check if a move has been added.
            Stone lastMove = board.LastMove;

            // If no move has been played generateg the first move...
            // Make up a Color opposite of the default to trigger startpattern matching.
            GoUtils.Color nextColor;    
            // With an empty board black is to move; otherwise the side opposite the last stone.
            if (lastMove == null)
                nextColor = GoUtils.Color.Black;
            else
                nextColor = Stone.InvertColor(board.LastMove.Color);

            return pm.Search(black, white, color ?? nextColor, BoardSize);
		}


        private string CoordinateComposantsToGtp(int x, int y)
        {
            if(x == -1 && y == -1)
            {
                return GtpPass;
            }


            // Columns from 'I' on skip one letter, so x=8 gives 'J'.
            char cx = (char)(x + 'A');
            if (cx >= 'I')
            {
                cx++;
            }

            // Turns zero-based y into GTP's 1-based row.
            ++y;

            return String.Format("{0}{1}", cx, y);
        }

    }

}
