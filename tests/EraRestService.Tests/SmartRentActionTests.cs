/*
 * Tests the SmartRentAction upload by building multipart/form-data bodies by hand and sending them
 * through the HTTP host, to EraRestService.PostSmartRentAction directly, or to MultipartParser
 * alone. The tests check the call status codes, the files written under the document folder, the
 * DocumentItems rows and what the parser extracts. Each upload test uses a fresh GUID-named folder
 * and deletes it when it succeeds, so runs do not see each other's files.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using EraModels;
using Newtonsoft.Json;
using Xunit;

namespace EraRestService.Tests
{
    public class SmartRentActionTests
    {
        // The document folder of the default settings, as the service's own default names it.
        private static readonly string DocumentFolder = Path.Combine(Path.GetTempPath(), "erarestservice-documents");
        /// <summary>
        /// Holds 0x00, 0xFF and CR LF pairs, so any reading that changes bytes or line endings
        /// would fail the byte-for-byte comparisons.
        /// </summary>
        private static readonly byte[] BinaryFile = { 0x00, 0x01, 0xFF, 0xFE, 0x0D, 0x0A, 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A };

        /// <summary>A body as MultipartParser reads it: the action part, then one part per file.</summary>
        private static byte[] Body(object action, params (string Name, byte[] Data)[] files)
        {
            // Latin-1 maps each byte 0–255 to one char and back, so binary file data survives the
            // StringBuilder round trip unchanged.
            Encoding latin1 = Encoding.GetEncoding("iso-8859-1");
            StringBuilder body = new StringBuilder();
            // A null action leaves the action part out, and a string is sent as it is, which lets
            // a test post malformed JSON.
            if (action != null)
                body.Append("--B0undary\r\nContent-Disposition: form-data; name=SmartRentActionContent\r\n\r\n").Append(action is string text ? text : JsonConvert.SerializeObject(action)).Append("\r\n");
            // Each file part names its file in the filename*=utf-8'' form, with no Content-Type
            // line.
            foreach (var file in files)
                body.Append("--B0undary\r\nContent-Disposition: form-data; name=file; filename*=utf-8''").Append(file.Name).Append("\r\n\r\n").Append(latin1.GetString(file.Data)).Append("\r\n");
            return latin1.GetBytes(body.Append("--B0undary--\r\n").ToString());
        }

        /// <summary>
        /// The first item's path has no trailing slash and the second's has one, so both forms must
        /// resolve to a folder.
        /// </summary>
        private static object Action(string folder) => new
        {
            DocumentId = 12,
            EntityId = 5001,
            EntityGUID = "3f1c9a",
            DocumentItems = new[] { new { DocumentFileName = "licence.txt", DocumentFilePath = folder + "/front" }, new { DocumentFileName = "photo.png", DocumentFilePath = folder + "/damage/" } }
        };

        private static Newtonsoft.Json.Linq.JToken Post(byte[] body)
        {
            ByteArrayContent content = new ByteArrayContent(body);
            // The boundary must be the same B0undary string that Body writes.
            content.Headers.ContentType = MediaTypeHeaderValue.Parse("multipart/form-data; boundary=B0undary");
            return Service.Call("POST", "SmartRentAction", content);
        }

        [Fact]
        public void UploadWritesEachFileByteForByteIntoItsFolder()
        {
            string folder = Path.Combine(DocumentFolder, "era-upload-" + Guid.NewGuid().ToString("N"));
            byte[] text = Encoding.UTF8.GetBytes("licence scan\n");

            // Code 0 is success; each file lands in the folder of the item with its name, front
            // for the text and damage for the binary.
            Assert.Equal(0, (int)Post(Body(Action(folder), ("licence.txt", text), ("photo.png", BinaryFile)))["CallStatus"]["Code"]);
            Assert.Equal(text, File.ReadAllBytes(Path.Combine(folder, "front", "licence.txt")));
            Assert.Equal(BinaryFile, File.ReadAllBytes(Path.Combine(folder, "damage", "photo.png")));
            Directory.Delete(folder, true);
        }

        [Fact]
        public void UploadWithoutAFilePartAnswersFatalErrorAndWritesNothing()
        {
            string folder = Path.Combine(DocumentFolder, "era-upload-" + Guid.NewGuid().ToString("N"));

            // Code 2 comes back when the body has an action but no file part, and no folder is
            // created.
            Assert.Equal(2, (int)Post(Body(Action(folder)))["CallStatus"]["Code"]);
            Assert.False(Directory.Exists(folder));
        }

        [Fact]
        public void UploadToAFolderOutsideTheDocumentFolderAnswersErrorAndWritesNothing()
        {
            string folder = Path.Combine(Path.GetTempPath(), "era-elsewhere-" + Guid.NewGuid().ToString("N"));

            // A folder outside the document folder gets code 1, and nothing is written there.
            Assert.Equal(1, (int)Post(Body(Action(folder), ("licence.txt", new byte[] { 65 })))["CallStatus"]["Code"]);
            Assert.False(Directory.Exists(folder));
        }

        [Fact]
        public async Task UploadSavesADocumentRowForEachItem()
        {
            string folder = Path.Combine(DocumentFolder, "era-upload-" + Guid.NewGuid().ToString("N"));
            // The flag is static, so it stays off for the rest of the test process and lets the
            // direct call below skip the token check.
            global::EraRestService.EraRestService.AuthenticateToken = false;
            byte[] body = Body(new { DocumentId = 77, EntityId = 5001, EntityGUID = "3f1c9a", DocumentItems = new[] { new { DocumentFileName = "licence.txt", DocumentFilePath = folder }, new { DocumentFileName = "photo.png", DocumentFilePath = folder } } },
                ("licence.txt", new byte[] { 65 }), ("photo.png", BinaryFile));

            Assert.Equal(CallStatus.enumCallStatus.csOk, (await new global::EraRestService.EraRestService().PostSmartRentAction(new MemoryStream(body))).CallStatus.Code);
            // DocumentId 77 is used by no other test here, so the selected rows come from this
            // upload alone.
            var rows = BackOffice.BackOfficeStore.Table("DocumentItems").Select("DocumentId = 77");
            Assert.Equal(new[] { "licence.txt", "photo.png" }, rows.Select(r => (string)r["DocumentFileName"]));
            Assert.All(rows, r => Assert.Equal(folder, (string)r["DocumentFilePath"]));
            Directory.Delete(folder, true);
        }

        [Fact]
        public void ParserReadsTheActionAndKeepsFileBytes()
        {
            // The parser reads the stream in its constructor, and Success, SRAction and
            // UploadedFiles are read afterwards.
            MultipartParser parser = new MultipartParser(new MemoryStream(Body(Action("/docs"), ("licence.txt", new byte[] { 65 }), ("photo.png", BinaryFile))));

            Assert.True(parser.Success);
            Assert.Equal(5001, parser.SRAction.EntityId);
            Assert.Equal("/docs/damage/", parser.SRAction.DocumentItems[1].DocumentFilePath);
            Assert.Equal(new[] { "licence.txt", "photo.png" }, parser.UploadedFiles.Select(f => f.FileName));
            Assert.Equal(BinaryFile, parser.UploadedFiles[1].Data);
        }

        [Fact]
        public void ParserReadsUtf8TextAndPartsWithAContentTypeLine()
        {
            // The whole body is UTF-8 with non-ASCII characters and Content-Type lines after each
            // Content-Disposition, so the parser must decode the text and skip those lines.
            string action = "{\"EntityGUID\":\"Seán\",\"DocumentItems\":[{\"DocumentFileName\":\"façade.png\"}]}";
            byte[] body = Encoding.UTF8.GetBytes("--B0undary\r\nContent-Disposition: form-data; name=SmartRentActionContent\r\nContent-Type: application/json\r\n\r\n" + action
                + "\r\n--B0undary\r\nContent-Disposition: form-data; name=file; filename*=utf-8''façade.png\r\nContent-Type: image/png\r\n\r\nPNG\r\n--B0undary--\r\n");
            MultipartParser parser = new MultipartParser(new MemoryStream(body));

            Assert.True(parser.Success);
            Assert.Equal("Seán", parser.SRAction.EntityGUID);
            Assert.Equal("façade.png", parser.UploadedFiles.Single().FileName);
            Assert.Equal(Encoding.ASCII.GetBytes("PNG"), parser.UploadedFiles.Single().Data);
        }

        [Fact]
        public void ParserFailsOnBadJsonAndWithoutFiles()
        {
            // Malformed action JSON fails the parse even when a file part is present.
            Assert.False(new MultipartParser(new MemoryStream(Body("{not json", ("a.txt", new byte[] { 65 })))).Success);

            MultipartParser noFiles = new MultipartParser(new MemoryStream(Body(Action("/docs"))));
            Assert.False(noFiles.Success);
            // Without file parts, UploadedFiles stays null while the action is still parsed.
            Assert.Null(noFiles.UploadedFiles);
            Assert.NotNull(noFiles.SRAction);
        }
    }
}
