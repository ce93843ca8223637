/*
 * Settings panel for external program paths backed by the ExternalPrograms settings. It registers
 * one entry, the Intersection executable under the key "IntersectionExe", in BindingSource before
 * calling SetupGrid.
 */
using Cyvovo.Novapoint.Core.Properties;
using Cyvovo.Novapoint.Core.Settings;

namespace Cyvovo.Novapoint.Core
{
  public class ExternalProgramsPanel : FilePathPanelBase
  {
    public ExternalProgramsPanel()
      : base(ExternalPrograms.Default, NovapointConfigurationResources.MenuText_Environment, NovapointConfigurationResources.HeaderText_Paths)
    {
      BindingSource.Add(new FilePathSettingsItem(AppSettings, NovapointConfigurationResources.IntersectionName,  //
                                                 "IntersectionExe", FilePathHelper.IntersectionUserDefined(), false, "IntersectionExe file|Intersection.exe"));
      SetupGrid();
    }
  }
}
