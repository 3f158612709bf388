/*
 * Tests of reading the template list file with ReadSRIScript. The list holds a General facility
 * followed by each named facility, each with its report types and their template lines in file
 * order. SaveCopy snapshots the bound lists, and SetKeysInListOrder renumbers keys and reassigns
 * sections after the tree moves items.
 */
using System;
using System.IO;
using System.Linq;
using ObleRix;
using Xunit;

namespace FrontEnd.Tests.ObleRix
{
    public class TemplateListTests
    {
        /// <summary>
        /// Facilities names the extra facilities, ReportType names the types of the General list,
        /// each type section lists "file|description" lines, and "North^Echo" holds North's lines
        /// for Echo. The first line starts with '#', and the Stress Echo description contains '#'
        /// and '//' to check that both are kept.
        /// </summary>
        internal const string Scripts = @"# SRDesigner Autosaved on 20240101 10:00

[Facilities]
North

[ReportType]
001=Echo
002=Vascular

[Echo]
001=echo_adult.ini|Adult Echo
002=echo_stress.ini|Stress Echo #2 // treadmill

[Vascular]
001=carotid.ini|Carotid

[North^Echo]
001=north_echo.ini|North Echo
";

        /// <summary>
        /// The file is named by ReadSRIScript.JalmetixSRIScripts inside its own GUID folder.
        /// </summary>
        internal static string Write(string text)
        {
            string dir = Path.Combine(Path.GetTempPath(), "obr_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string path = Path.Combine(dir, ReadSRIScript.JalmetixSRIScripts);
            File.WriteAllText(path, text);
            return path;
        }

        [Fact]
        public void ListIsReadPerFacilityAndReportTypeInFileOrder()
        {
            var list = new ReadSRIScript(Write(Scripts));

            // General comes first even though only North is listed under Facilities.
            Assert.Equal(new[] { "General", "North" }, list.ListScripts.Select(f => f.facility));
            var general = list.ListScripts[0];
            Assert.Equal(new[] { "Echo", "Vascular" }, general.srTypes.Select(t => t.section));
            Assert.Equal(new[] { "echo_adult.ini", "echo_stress.ini" }, general.srTypes[0].inicontents.Select(s => s.inifile));
            // Read whole: an INI reader would take "#2 ..." for a remark.
            Assert.Equal("Stress Echo #2 // treadmill", general.srTypes[0].inicontents[1].description);
            var north = list.ListScripts[1].srTypes.Single().inicontents.Single();
            Assert.Equal("North Echo", north.description);
            Assert.Equal("North", north.facility);
            Assert.Equal("Echo", north.section);
            Assert.Equal("001", north.key);
            // Each template line keeps a reference to the type that holds it.
            Assert.Same(list.ListScripts[1].srTypes[0], north._parent);
        }

        [Fact]
        public void ReorderIsKeptInTheSavedCopyOnly()
        {
            var list = new ReadSRIScript(Write(Scripts));
            var echo = list.ListScripts[0].srTypes[0];

            // The tree moves the dropped template inside the bound list.
            echo.inicontents.Move(1, 0);
            // Taken while Stress Echo is first; moving it back afterwards must not reach the copy.
            var saved = list.SaveCopy();
            echo.inicontents.Move(0, 1);

            Assert.Equal(new[] { "echo_stress.ini", "echo_adult.ini" }, saved[0].srTypes[0]._inicontents.Select(s => s.inifile));
            // The copy's lines point to the copy's types, not to the live ones.
            Assert.Same(saved[0].srTypes[0], saved[0].srTypes[0]._inicontents[0]._parent);
            Assert.Equal(new[] { "echo_adult.ini", "echo_stress.ini" }, echo.inicontents.Select(s => s.inifile));
        }

        [Fact]
        public void KeysFollowTheListOrderAfterAReorder()
        {
            var list = new ReadSRIScript(Write(Scripts));
            var echo = list.ListScripts[0].srTypes[0];
            var vascular = list.ListScripts[0].srTypes[1];
            var stress = echo.inicontents[1];

            // Stress Echo dropped first, Adult Echo dropped into Vascular, then the list is saved:
            // its file numbers each type's lines from 001.
            echo.inicontents.Move(1, 0);
            var adult = echo.inicontents[1];
            echo.inicontents.Remove(adult);
            vascular.inicontents.Add(adult);
            // Renumbers each type from 001 in list order and gives moved lines the section of
            // their new type. Echo now holds only Stress Echo as 001, and Vascular holds Carotid
            // as 001 and Adult Echo as 002.
            list.SetKeysInListOrder();

            Assert.Equal("001", stress.key);
            Assert.Equal("002", adult.key);
            Assert.Equal("Vascular", adult.section);
            // North's list was not touched and keeps 001.
            Assert.Equal("001", list.ListScripts[1].srTypes[0].inicontents[0].key);
        }
    }
}
