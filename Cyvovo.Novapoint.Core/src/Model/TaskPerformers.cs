using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Cyvovo.Novapoint.Core
{
    /// <summary>What the application knows of a task type: its name, icon and current version.</summary>
    public class TaskTypeDefinition
    {
        public string Tag { get; set; }
        public string Name { get; set; }
        public int CurrentVersion { get; set; }
        public byte[] SvgImage { get; set; }
        public Image Icon { get; set; }
    }

    /// <summary>A registry entry: the definition of one task-type tag.</summary>
    public class TaskTagTaskPerformerList
    {
        internal TaskTagTaskPerformerList(TaskTypeDefinition definition)
        {
            Definition = definition;
        }

        public TaskTypeDefinition Definition { get; }
    }

    /// <summary>
    /// The task types the application knows, by tag. Default is the application's registry: tasks
    /// compare their version with it.
    /// </summary>
    public class TaskPerformerRegistry
    {
        private readonly List<TaskTagTaskPerformerList> m_Entries = new List<TaskTagTaskPerformerList>();

        public static TaskPerformerRegistry Default { get; } = new TaskPerformerRegistry();

        public IEnumerable<TaskTagTaskPerformerList> Entries => m_Entries;

        /// <summary>Adds the definition, replacing one registered with the same tag.</summary>
        public void Register(TaskTypeDefinition definition)
        {
            m_Entries.RemoveAll(e => e.Definition.Tag == definition.Tag);
            m_Entries.Add(new TaskTagTaskPerformerList(definition));
        }

        /// <summary>The definition registered for the tag, or null.</summary>
        public TaskTypeDefinition FindTaskTypeDefinition(string tag)
        {
            return m_Entries.FirstOrDefault(e => e.Definition.Tag == tag)?.Definition;
        }
    }

    public enum TaskPerformerVerb
    {
        Editor
    }

    /// <summary>A tool that performs a task; the explorer marks the task an editor works on.</summary>
    public interface ITaskPerformer
    {
        TaskPerformerVerb Verb { get; }

        QuadriTaskDefinition TaskBeingPerformed { get; }
    }

    /// <summary>Reads the stored form of a task; here only its version.</summary>
    public class GenericTaskSerializer
    {
        private GenericTaskSerializer(int version)
        {
            Version = version;
        }

        /// <summary>The version of its task type the task was saved with.</summary>
        public int Version { get; }

        public static GenericTaskSerializer TryCreateAndInitialize(QuadriTaskDefinition taskDefinition)
        {
            return new GenericTaskSerializer(taskDefinition.Version);
        }
    }
}
