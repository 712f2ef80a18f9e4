/*
 * Flags Image field values that point at a Content Hub asset but carry no alternate text. Evaluate
 * passes a missing field, an empty value, bare "<image />" markup, and media library images, which
 * have a mediaid and no stylelabs-content-type. Any other value passes only with a non-empty alt
 * attribute, and otherwise fails with Error.
 */
using System;
using System.Runtime.Serialization;
using Sitecore.Data.Fields;
using Sitecore.Data.Validators;
using Sitecore.Shell.Applications.ContentEditor;

namespace Sitecore.Connector.ContentHub.DAM.Validators
{
  [Serializable]
  public class MImageAltFieldValidator : StandardValidator
  {
    public MImageAltFieldValidator()
    {
    }

    /// <summary>
    /// Serialization constructor that passes info and context to the base validator.
    /// </summary>
    public MImageAltFieldValidator(SerializationInfo info, StreamingContext context) : base(info, context)
    {
    }

    public override string Name
    {
      get
      {
        return "MImageAltFieldValidator";
      }
    }

    protected override ValidatorResult Evaluate()
    {
      Field field = this.GetField();
      if (field == null)
      {
        return ValidatorResult.Valid;
      }

      var controlValidationValue = this.ControlValidationValue;
      if (string.IsNullOrEmpty(controlValidationValue))
      {
        return ValidatorResult.Valid;
      }

      if (string.Compare(controlValidationValue, "<image />", StringComparison.InvariantCulture) == 0)
      {
        return ValidatorResult.Valid;
      }

      var xmlValue = new XmlValue(controlValidationValue, Constants.XmlImageRoot);
      // Both conditions must hold, so a value that has a mediaid and also a stylelabs-content-type
      // still goes on to the alt check.
      if (string.IsNullOrWhiteSpace(xmlValue.GetAttribute(Constants.StylelabsContentTypeAttribute)) && !string.IsNullOrWhiteSpace(xmlValue.GetAttribute(Constants.MediaIdAttribute)))
      {
        return ValidatorResult.Valid;
      }

      string alt = xmlValue.GetAttribute(Constants.AltAttribute);
      if (!string.IsNullOrEmpty(alt))
      {
        return ValidatorResult.Valid;
      }

      this.Text = this.GetText("Alternate text is missing in the Image field \"{0}\".", field.DisplayName);

      return this.GetFailedResult(ValidatorResult.Error);
    }

    /// <summary>
    /// Caps this validator's result at Error.
    /// </summary>
    protected override ValidatorResult GetMaxValidatorResult()
    {
      return this.GetFailedResult(ValidatorResult.Error);
    }
  }
}
