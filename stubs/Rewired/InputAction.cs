// Stand-in for Rewired's InputAction, InputActionEventData and ActionIdPropertyAttribute (input library; the real one can't be had here).
using System;

namespace Rewired
{
    public partial class InputAction
    {
        readonly int _id;
        readonly string _name;
        readonly InputActionType _type;
        readonly int _categoryId;

        public InputAction(int id, string name, InputActionType type, int categoryId)
        {
            _id = id;
            _name = name;
            _type = type;
            _categoryId = categoryId;
        }

        public int id { get { return _id; } }
        public string name { get { return _name; } }
        public string descriptiveName { get { return _name; } }

        public override string ToString()
        {
            return _name;
        }
    }

    /// <summary>What an input event delegate receives: one action of one player, read at the time of the event.</summary>
    public partial struct InputActionEventData
    {
        public readonly int playerId;
        public readonly int actionId;
        public readonly InputActionEventType eventType;
        public readonly UpdateLoopType updateLoop;

        public InputActionEventData(int playerId, int actionId, InputActionEventType eventType, UpdateLoopType updateLoop)
        {
            this.playerId = playerId;
            this.actionId = actionId;
            this.eventType = eventType;
            this.updateLoop = updateLoop;
        }

        public Player player { get { return ReInput.players.GetPlayer(playerId); } }

        public float GetAxis()
        {
            Player p = player;
            return p != null ? p.GetAxis(actionId) : 0f;
        }
    }

    /// <summary>Marks an int field as holding an action id, the ids being the constants of the given class.</summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public partial class ActionIdPropertyAttribute : Attribute
    {
        public ActionIdPropertyAttribute(Type type)
        {
            this.type = type;
        }

        public Type type { get; private set; }
    }
}
