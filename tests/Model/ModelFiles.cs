/*
 * Builds the fixture for the model tests: a binder that lists a readable road model, a model whose
 * file is never written, and a model whose file stops after an unfinished tag. Each call to Write
 * creates a new, uniquely named folder, so no two loads share files. Task and Folder are extension
 * methods that find task types in a model's task tree by id; Folder casts the result to a folder.
 */
using System;
using System.IO;
using Cyvovo.Novapoint.Core;

namespace Cyvovo.Novapoint.Tests.Model
{
    /// <summary>Writes a binder with a road model, a missing model and a broken one to a new temp folder.</summary>
    internal static class ModelFiles
    {
        /// <summary>
        /// The tests depend on these ids. Features 1 and 2 are of type 10, and features 3 (a proxy)
        /// and 4 are of type 20. Link 100 and node 200 are the net elements, and Part A holds
        /// feature 4 and node 200. Task tree 1 contains folder 2 with tasks 3 and read-only 4,
        /// read-only folder 5, and composite 6, which allows only ALIGN.
        /// </summary>
        public const string Road = @"<Model Id='11111111-1111-1111-1111-111111111111' Name='Road' TypeRegistry='NVDB'>
  <FeatureType Id='10' Name='Road line'/>
  <FeatureType Id='20' Name='Sign'/>
  <Feature Id='1' Type='10' Name='Centre'><Location NetElement='100'/><Association Type='Child' Features='3'/></Feature>
  <Feature Id='2' Type='10' Name='Edge' State='ReadOnly'/>
  <Feature Id='3' Type='20' Name='Stop' Proxy='true'/>
  <Feature Id='4' Type='20' Name='Yield'/>
  <Link Id='100' Name='L1'><Part Number='1'/><Part Number='2' EndDate='2020-01-01T00:00:00'/></Link>
  <Node Id='200'/>
  <SubModel Guid='22222222-2222-2222-2222-222222222222' Name='Part A' Features='4' NetElements='200'/>
  <Tasks Id='1'>
    <Folder Id='2' Name='Design'>
      <Task Id='3' Name='Alignment' Tag='ALIGN' Version='1'>
        <Execution Name='Run 1' Time='2024-01-01T10:00:00'>
          <Result NetElements='100'><Type Id='10' Features='1 2'/></Result>
          <Selection Name='IFC_IfcRelContainedInSpatialStructure'><Type Id='20'/></Selection>
        </Execution>
      </Task>
      <Task Id='4' Name='Locked' Tag='ALIGN' ReadOnly='true'/>
    </Folder>
    <Folder Id='5' Name='Archive' ReadOnly='true'/>
    <Composite Id='6' Name='Road' Tag='ROAD' Restricted='true' Allow='ALIGN'>
      <Task Id='7' Name='Profile' Tag='PROFILE'/>
    </Composite>
  </Tasks>
</Model>";

        public static readonly Guid RoadId = new Guid("11111111-1111-1111-1111-111111111111");
        public static readonly Guid PartAGuid = new Guid("22222222-2222-2222-2222-222222222222");

        /// <summary>
        /// Tests can pass an edited copy of Road to load a variant of the model from its own
        /// folder.
        /// </summary>
        public static Binder Load(string road = Road)
        {
            return Binder.Load(Write(road));
        }

        /// <summary>Writes the files and returns the binder's file name.</summary>
        public static string Write(string road = Road)
        {
            // A fresh GUID makes the folder name unique, which isolates each binder and its model
            // files. Nothing here deletes the folders.
            string folder = Path.Combine(Path.GetTempPath(), "model-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "Road.npmodel"), road);
            // The file holds only an unfinished start tag, so reading it fails and the binder
            // keeps the model as a proxy that cannot be read.
            File.WriteAllText(Path.Combine(folder, "Broken.npmodel"), "<Model");
            // Missing.npmodel is listed but never written, which produces the proxy for a file
            // that is not found.
            File.WriteAllText(Path.Combine(folder, "Project.npbinder"), @"<Binder Name='Project'>
  <Model File='Road.npmodel' Active='true'/>
  <Model File='Missing.npmodel'/>
  <Model File='Broken.npmodel'/>
</Binder>");
            return Path.Combine(folder, "Project.npbinder");
        }

        /// <summary>
        /// Looks up any task type by id through the tree's index, folders included, so Folder can
        /// use it too.
        /// </summary>
        public static QuadriTaskType Task(this QuadriModel model, int id)
        {
            return model.TaskTree.TaskIndex.FindTaskType(id);
        }

        public static ITaskFolder Folder(this QuadriModel model, int id)
        {
            // The cast throws if the id belongs to a plain task rather than a folder.
            return (ITaskFolder)model.Task(id);
        }
    }
}
