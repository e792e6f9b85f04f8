/*
 * Named choices for the game's sounds, play modes, path shapes, sandbox panel sizes, tilt patterns
 * and try outcomes, along with the states a Leaf moves through and the kinds of meadow flower.
 * FlowerKind is picked by casting a random 0 to 3, so its four members must keep that count.
 */
using System;
using System.Collections.Concurrent;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Xml.Serialization;

namespace BalanceGame.Game
{
    internal enum SoundKind
    {
        Floor, Wall, Cone, TallWall, Frame, WheelChock, Tap
    }

    internal enum Mode { Grab, Tilt, Sandbox }

    internal enum PathMode { Figure8, Square, Circle }

    internal enum SandboxUI { Collapsed, Minimized, Compact, Full }

    internal enum TiltKind { Step, Sine, Random }

    internal enum TryOutcome { None, Success, Failure }

    // ------------------------------------------------------------------
    // Falling leaves: ambient, physicsless, whole-screen life
    // ------------------------------------------------------------------

    internal enum LeafState { Falling, Dissolving, Landed }

    // ------------------------------------------------------------------
    // The meadow along the bottom of the window
    // ------------------------------------------------------------------

    internal enum FlowerKind { Grass, Daisy, RoundFlower, OxEyeDaisy }
}
