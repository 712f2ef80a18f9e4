/*
 * Holds the asset picked in the selection dialog, deserialized from JSON: id, source and thumbnail
 * URIs, alternative text and file type. Height and width are kept as strings.
 */
using Newtonsoft.Json;
using System;

namespace Sitecore.Connector.ContentHub.DAM.Models
{

  public class MDialogResult
  {
    [JsonProperty(Constants.FileIdJsonProperty)]
    public string Id { get; set; }

    [JsonProperty(Constants.FileSourceUrlJsonProperty)]
    public Uri Source { get; set; }

    [JsonProperty(Constants.FileThumbnailJsonProperty)]
    public Uri Thumbnail { get; set; }

    [JsonProperty(Constants.FileAlternativeJsonProperty)]
    public string Alternative { get; set; }

    [JsonProperty(Constants.FileTypeJsonProperty)]
    public MFileType MFileType { get; set; }

    [JsonProperty(Constants.FileHeightJsonProperty)]
    public string Height { get; set; }

    [JsonProperty(Constants.FileWidthJsonProperty)]
    public string Width { get; set; }
  }
}
