/*
 * Empty MainController subclass, so every action query keeps returning false.
 */
using Syriren.Game.Controller;

namespace Syriren.Game.Controller
{
    class NetworkController : MainController
    {
        public NetworkController() { }
    }
}
