// Stand-in for the maker's action framework: actions with an id, text and icons, the manager
// that finds them by id, and the creator that makes an action of each [ActionMethod] method.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;

namespace Cyvovo.Core.Actions
{
    public enum IconSize
    {
        Menu
    }

    /// <summary>An action's icons. The actions made here have none.</summary>
    public class ActionIcons
    {
        public object SvgIcon { get; set; }

        public bool HasSvgIcon()
        {
            return SvgIcon != null;
        }

        public Image GetExactIcon(IconSize size)
        {
            return null;
        }
    }

    /// <summary>A tool tip of several lines.</summary>
    public class SuperToolTip
    {
    }

    /// <summary>Gives an action class instance the id that is added to its action id.</summary>
    public interface IInstanceId
    {
        string GetId();
    }

    public class ActionBase
    {
        public ActionBase(string id)
        {
            Id = id;
        }

        public string Id { get; }

        public virtual string Text { get; set; }

        public virtual string ToolTip { get; set; }

        public virtual SuperToolTip SuperToolTip { get; set; }

        public bool Visible { get; set; } = true;

        public ActionIcons Icons { get; set; } = new ActionIcons();

        public bool IsAllowedToRun()
        {
            return IsAllowedToRun(null);
        }

        public virtual bool IsAllowedToRun(object target)
        {
            return true;
        }

        public virtual void Execute()
        {
            Execute(null);
        }

        public virtual void Execute(object target)
        {
        }
    }

    /// <summary>An action that only holds others, shown as a sub-menu.</summary>
    public class GroupAction : ActionBase
    {
        public GroupAction(string id)
            : base(id)
        {
        }

        public List<ActionBase> SubActions { get; } = new List<ActionBase>();
    }

    /// <summary>Marks a separator in a list of actions.</summary>
    public class SeparatorAction : ActionBase
    {
        public SeparatorAction()
            : base("-")
        {
        }
    }

    public class ActionManager
    {
        private readonly Dictionary<string, ActionBase> m_Actions = new Dictionary<string, ActionBase>();

        /// <summary>The id "-" finds the separator, as lists of action ids use it.</summary>
        public ActionManager()
        {
            Add(new SeparatorAction());
        }

        public void Add(ActionBase action)
        {
            m_Actions[action.Id] = action;
        }

        public ActionBase Find(string id)
        {
            ActionBase action;
            return m_Actions.TryGetValue(id, out action) ? action : null;
        }
    }

    /// <summary>Marks a method taking the action's target as an action.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class ActionMethodAttribute : Attribute
    {
        public ActionMethodAttribute(string text)
        {
            Text = text;
        }

        public string Text { get; }

        /// <summary>A method of the same object, taking the target, that says whether it may run.</summary>
        public string AllowedToRunMethodName { get; set; }

        public string DefaultToolTipText { get; set; }
    }

    /// <summary>
    /// Makes an action of each [ActionMethod] method of an object, with the id
    /// "RuntimeTypeFullName.MethodName", and adds it to the action manager.
    /// </summary>
    public class ActionCreator
    {
        private readonly ActionManager m_ActionManager;

        public ActionCreator(ActionManager actionManager)
        {
            m_ActionManager = actionManager;
        }

        public void MakeActionsFromObject(object source)
        {
            foreach (MethodInfo method in source.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance))
            {
                var attribute = method.GetCustomAttribute<ActionMethodAttribute>();
                if (attribute != null)
                {
                    m_ActionManager.Add(new MethodAction(source, method, attribute));
                }
            }
        }

        private class MethodAction : ActionBase
        {
            private readonly object m_Source;
            private readonly MethodInfo m_Method;
            private readonly MethodInfo m_AllowedToRun;

            public MethodAction(object source, MethodInfo method, ActionMethodAttribute attribute)
                : base(source.GetType().FullName + "." + method.Name)
            {
                m_Source = source;
                m_Method = method;
                if (attribute.AllowedToRunMethodName != null)
                    m_AllowedToRun = source.GetType().GetMethod(attribute.AllowedToRunMethodName);
                Text = attribute.Text;
                ToolTip = attribute.DefaultToolTipText;
            }

            public override bool IsAllowedToRun(object target)
            {
                return m_AllowedToRun == null || (bool)Invoke(m_AllowedToRun, target);
            }

            public override void Execute(object target)
            {
                Invoke(m_Method, target);
            }

            private object Invoke(MethodInfo method, object target)
            {
                try
                {
                    return method.Invoke(m_Source, method.GetParameters().Length == 0 ? null : new[] { target });
                }
                catch (TargetInvocationException e)
                {
                    throw e.InnerException ?? e;
                }
            }
        }
    }
}
