/*
 * Fluent extension methods that fill a MimeKit MimeMessage and return the same message for
 * chaining. The address setters replace the From, To or Cc list, and SetSubject replaces the
 * subject. Text and attachments are added as parts through AttachEntry, which leaves the body as a
 * multipart/mixed holding the parts in call order.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using MimeKit;
using NotificationService.Core;

namespace NotificationService.Services
{
    public static class MimeMessageBuilder
    {
        /// <summary>
        /// Clears To first, so repeated calls leave a single recipient. The encoding applies to the
        /// display name.
        /// </summary>
        public static MimeMessage SetTo(this MimeMessage self, Encoding encoding, EmailAddress address)
        {
            self.To.Clear();
            var mailboxAddress = new MailboxAddress(encoding, address.DisplayName, address.Address);
            self.To.Add(mailboxAddress);

            return self;
        }

        public static MimeMessage SetFrom(this MimeMessage self, Encoding encoding, EmailAddress address)
        {
            self.From.Clear();
            var mailboxAddress = new MailboxAddress(encoding, address.DisplayName, address.Address);
            self.From.Add(mailboxAddress);

            return self;
        }

        public static MimeMessage SetSubject(this MimeMessage self, Encoding encoding, string text)
        {
            self.Subject = text;
            return self;
        }

        /// <summary>
        /// A null collection leaves Cc empty. Duplicate addresses are added as given.
        /// </summary>
        public static MimeMessage SetCc(this MimeMessage self, Encoding encoding, IEnumerable<EmailAddress> addressCollection)
        {
            self.Cc.Clear();
            if (addressCollection != null)
                foreach (var addr in addressCollection)
                {
                    var mailboxAddress = new MailboxAddress(encoding, addr.DisplayName, addr.Address);
                    self.Cc.Add(mailboxAddress);
                }

            return self;
        }

        /// <summary>
        /// Each call adds another plain-text part rather than replacing earlier text.
        /// </summary>
        public static MimeMessage SetText(this MimeMessage self, Encoding encoding, string text)
        {
            var bodyText = new TextPart(MimeKit.Text.TextFormat.Plain);
            bodyText.SetText(encoding, text);

            AttachEntry(self, bodyText);
            return self;
        }

        /// <summary>
        /// Every attachment from this overload gets the same fixed file name.
        /// </summary>
        public static MimeMessage AttachImage(this MimeMessage self, Stream image, string contentType)
        {
            // The stream is read only when the message is written, so it must stay open until
            // then. Base64 transfer encoding carries the binary data over SMTP.
            var attach = new MimePart(contentType)
            {
                Content = new MimeContent(image, ContentEncoding.Default), // Sets up the content holding the attached file
                ContentDisposition = new ContentDisposition(ContentDisposition.Attachment),
                ContentTransferEncoding = ContentEncoding.Base64,
                FileName = "SceneImage.jpg" // Sets up the attached file
            };
            AttachEntry(self, attach);

            return self;
        }

        public static MimeMessage AttachImage(this MimeMessage self, Stream image, string contentType, string fileName)
        {
            var attach = new MimePart(contentType)
            {
                Content = new MimeContent(image, ContentEncoding.Default), // Sets up the content holding the attached file
                ContentDisposition = new ContentDisposition(ContentDisposition.Attachment),
                ContentTransferEncoding = ContentEncoding.Base64,
                FileName = fileName
            };
            AttachEntry(self, attach);

            return self;
        }

        /// <summary>
        /// Handles three cases. An existing Multipart body gets the part appended. Any other body
        /// is wrapped together with the new part in a new multipart/mixed. With no body, the part
        /// becomes the only child of a new multipart/mixed. Example: SetText followed by two
        /// AttachImage calls gives mixed{text, image1, image2}.
        /// </summary>
        public static MimeMessage AttachEntry(this MimeMessage self, MimePart newEntry)
        {
            switch (self.Body)
            {
                case Multipart multipart:
                    multipart.Add(newEntry);
                    break;
                case { } body:
                {
                    self.Body = new Multipart("mixed") {body, newEntry};
                    break;
                }
                default:
                    self.Body = new Multipart("mixed") { newEntry };
                    break;
            }

            return self;
        }
    }
}
