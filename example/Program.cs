/*
 * Starts the session and runs each standard-input line until input ends.
 */
using System;
using RouletteRevival.Example;

Session.Start();
string line;
while ((line = Console.ReadLine()) != null)
    Session.Run(line);
