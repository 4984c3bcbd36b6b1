// Stand-in of MelonLoader's logger: one line a message on standard output, "[Mod Name] text".
using System;

namespace MelonLoader;

public static class MelonLogger
{
    public sealed class Instance
    {
        private readonly string _name;

        public Instance(string name) => _name = name;

        public void Msg(string text) => Write(text);

        public void Warning(string text) => Write("[Warning] " + text);

        public void Error(string text) => Write("[Error] " + text);

        private void Write(string text) => Console.WriteLine($"[{_name}] {text}");
    }
}
