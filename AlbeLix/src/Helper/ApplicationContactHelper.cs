/*
 * Builds a contact-page URL for a dialog by filling a fixed three-slot template with the
 * lowercased promo tag, the lowercased dialog name and an encoded payload. The payload is a
 * ContactInfo object carrying the user's email, the product id, an OS label taken from
 * WindowsVersionHelper, a version label chosen by the app's purpose, and extra key/value details;
 * it is serialized to JSON, Base64-encoded and URL-escaped.
 */
using System;
using AlbeLix.Models;
using Newtonsoft.Json;

namespace AlbeLix.Helper
{
    public static class ApplicationContactHelper
    {
        public enum Dialog
        {
            AboutUs,
            Registration,
            Settings
        }

        /// <summary>
        /// Slot 0 takes the promo tag, slot 1 the dialog name and slot 2 the escaped payload.
        /// </summary>
        private static readonly string AbContactUrl = @"http://go.vendor.example/contact/{0}/{1}/{2}";

        public static string GetContactUrl(Dialog dialog, AppInformation appInfo, string userEmail)
        {
            // For example, Dialog.AboutUs becomes "aboutus".
            string dialogType = dialog.ToString().ToLower();
            var json = GetContactJsonString(appInfo, userEmail);
            // A null PromoTag throws here, because ToLower is called on it directly.
            return string.Format(AbContactUrl, appInfo.PromoTag.ToLower(), dialogType, json);
        }

        private static string GetContactJsonString(AppInformation appInfo, string userEmail)
        {
            var allInfo = new ContactInfo
            {
                Email = userEmail,
                Product = appInfo.AppId
            };
            switch (WindowsVersionHelper.Version)
            {
                case WindowsVersion.Win10:
                    allInfo.Os = ContactInfo.OsConstants.Windows10;
                    break;
                // Both Win81 and Win8 report the Windows81 label.
                case WindowsVersion.Win81:
                    allInfo.Os = ContactInfo.OsConstants.Windows81;
                    break;
                case WindowsVersion.Win8:
                    allInfo.Os = ContactInfo.OsConstants.Windows81;
                    break;
                case WindowsVersion.Win7:
                    allInfo.Os = ContactInfo.OsConstants.Windows7;
                    break;
                default:
                    allInfo.Os = ContactInfo.OsConstants.WindowsUnknown;
                    break;
            }

            // Website apps get V2 when the tip screen feature is on and V1 otherwise; purposes
            // other than the three tested leave Version unassigned here.
            if (appInfo.Purpose == Purpose.Website)
            {
                if (appInfo.Features.TipScreen)
                    allInfo.Version = ContactInfo.VersionConstants.WebsiteV2;
                else
                    allInfo.Version = ContactInfo.VersionConstants.WebsiteV1;
            }
            else if (appInfo.Purpose == Purpose.Promotion)
            {
                allInfo.Version = ContactInfo.VersionConstants.Promotion;
            }
            else if (appInfo.Purpose == Purpose.Shop)
            {
                allInfo.Version = ContactInfo.VersionConstants.Shop;
            }

            allInfo.Extras.Add("app-name", appInfo.AppName);
            allInfo.Extras.Add("promo-tag", appInfo.PromoTag);
            allInfo.Extras.Add("os-version", WindowsVersionHelper.VersionString);
            // The bool prints as "True" or "False".
            allInfo.Extras.Add("os-x64", WindowsVersionHelper.is64bit().ToString());

            // Base64 output can contain '+', '/' and '=', so it is escaped to fit into a single
            // URL path segment.
            var json = JsonConvert.SerializeObject(allInfo);
            var base64 = StringHelper.Base64Encode(json);
            var escaped = Uri.EscapeDataString(base64);

            return escaped;
        }
    }
}
