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
    [JsonProperty("id")]
    public string Id { get; set; }

    [JsonProperty("source")]
    public Uri Source { get; set; }

    [JsonProperty("thumbnail")]
    public Uri Thumbnail { get; set; }

    [JsonProperty("alternative")]
    public string Alternative { get; set; }

    [JsonProperty("file_type")]
    public MFileType MFileType { get; set; }

    [JsonProperty("height")]
    public string Height { get; set; }

    [JsonProperty("width")]
    public string Width { get; set; }
  }
}
