/*
 * Plain settings holder for one install: zip file names, a destination folder, Verze and a
 * product, with no logic.
 */
using System.Collections.Generic;
using MaPSetup.CodeBehind.Enums;

namespace MaPSetup
{
  public class InstallProperty
  {
    public List<string> ZipFilenames { get; set; }
    public string DestinationFolder { get; set; }
    public string Verze { get; set; }
    public EProdukt Produkt { get; set; }

  }
}
