using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml;
using Cyvovo.Core.Configuration;
using Cyvovo.Core.Model;
using log4net;

namespace Cyvovo.Novapoint.Core
{
    /// <summary>
    /// A binder: the set of models a binder file (.npbinder, format in README) lists, one of them
    /// active. A listed model that cannot be read is an UnloadedModelProxy saying why.
    /// </summary>
    public class Binder : ModelSet
    {
        private static readonly ILog m_Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>Each model's file as the binder file names it.</summary>
        private readonly Dictionary<IModel, string> m_ModelFiles = new Dictionary<IModel, string>();

        private Binder(string filename, string name)
        {
            Filename = filename;
            Name = name;
        }

        /// <summary>The binder file's full path.</summary>
        public string Filename { get; }

        public string Name { get; }

        /// <summary>The active model when it is loaded; null otherwise.</summary>
        public new QuadriModel ActiveModel => base.ActiveModel as QuadriModel;

        public event EventHandler Saved;

        /// <summary>
        /// Reads a binder file and the model files it lists, relative to its folder. Throws
        /// IOException or XmlException when the binder file itself cannot be read.
        /// </summary>
        public static Binder Load(string fileName)
        {
            string fullName = Path.GetFullPath(fileName);
            XmlDocument document = new XmlDocument();
            document.Load(fullName);
            XmlElement root = document.DocumentElement;
            Binder binder = new Binder(fullName, root.HasAttribute("Name") ? root.GetAttribute("Name") : Path.GetFileNameWithoutExtension(fullName));

            foreach (XmlElement element in root.SelectChildElements("Model"))
            {
                string file = element.GetAttribute("File");
                IModel model = LoadModel(Path.Combine(Path.GetDirectoryName(fullName), file));
                binder.m_ModelFiles[model] = file;
                binder.AddModel(model);
                if (element.GetAttribute("Active") == "true")
                    ((ModelSet)binder).ActiveModel = model;
            }
            return binder;
        }

        /// <summary>Writes the binder file: its name, its models and which is active. Raises Saved.</summary>
        public void Save()
        {
            XmlDocument document = new XmlDocument();
            XmlElement root = document.CreateElement("Binder");
            root.SetAttribute("Name", Name);
            document.AppendChild(root);
            foreach (IModel model in Models)
            {
                XmlElement element = document.CreateElement("Model");
                element.SetAttribute("File", m_ModelFiles.TryGetValue(model, out string file) ? file : ((QuadriModel)model).FileName);
                if (model == base.ActiveModel)
                    element.SetAttribute("Active", "true");
                root.AppendChild(element);
            }
            document.Save(Filename);
            Saved?.Invoke(this, EventArgs.Empty);
        }

        private static IModel LoadModel(string fileName)
        {
            string name = Path.GetFileNameWithoutExtension(fileName);
            if (!File.Exists(fileName))
                return new UnloadedModelProxy(name, "file not found");
            try
            {
                return QuadriModel.Load(fileName);
            }
            catch (Exception ex)
            {
                m_Log.Error("Model file '" + fileName + "' cannot be read.", ex);
                return new UnloadedModelProxy(name, "cannot be read: " + ex.Message);
            }
        }
    }
}
