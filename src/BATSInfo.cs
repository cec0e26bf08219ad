/*
 * Registers the plugin assembly with Grasshopper by overriding the assembly-info properties: a
 * display name, no icon, an empty description, a fixed GUID, and author name and contact strings.
 */
using System;

using Grasshopper;
using Grasshopper.Kernel;


namespace BATS
{
  public class BATSInfo : GH_AssemblyInfo
  {
    public override string Name
    {
      get
      {
        return "BATS";
      }
    }
    public override System.Drawing.Bitmap Icon
    {
      get
      {
        return null;
      }
    }
    public override string Description
    {
      get
      {
        return "";
      }
    }
    public override Guid Id
    {
      get
      {
        // Grasshopper identifies the assembly by this GUID, so it has to stay the same across
        // builds.
        return new Guid("973a9dce-57e5-4a4c-bedb-a66b3408234f");
      }
    }

    public override string AuthorName
    {
      get
      {
        return "Jane Doe and John Roe. Example University.";
      }
    }
    public override string AuthorContact
    {
      get
      {
        return "jane.doe@university.example; john.roe@university.example";
      }
    }
  }
}
