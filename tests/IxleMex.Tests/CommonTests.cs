/*
 * Exercises the common helpers: a settings reader that fills a nested config object from XML text
 * and checks that XML against a settings type, an error-text parser that fills placeholders in
 * masks, a component checker whose Changed event follows status changes, and the mapping of
 * component states to terminal loading steps. Station, Limits and TestConfig only give the reader
 * and the check a target shape. GoodXml is the shared input, and the second test builds its faulty
 * file from it by literal string replacement, so those replacements must keep matching GoodXml
 * exactly. The tests share no state.
 */
using System.Collections.Generic;
using System.Linq;
using Brarovo.Front.Api.IxleMex.Common.Attributes;
using Brarovo.Front.Api.IxleMex.Common.Helpers;
using Brarovo.Front.Api.IxleMex.Common.LoadingStatus;
using Brarovo.Front.Api.IxleMex.Common.LoadingStatus.Enums;
using Brarovo.Front.Api.IxleMex.Common.LoadingStatus.Helpers;
using Brarovo.Front.Api.IxleMex.Common.LoadingStatus.Interfaces;
using Brarovo.Front.Api.IxleMex.Common.Models;
using Brarovo.Front.Api.IxleMex.Domain.Models;
using Brarovo.Front.Api.Lightning.Domain.Helpers;
using LoadingStatus.Checker;
using LoadingStatus.Helpers.Enums;
using Xunit;

namespace IxleMex.Tests
{
    public class CommonTests
    {
        /// <summary>
        /// GoodXml gives Mode as lowercase "slow" and the test expects Mode.Slow, so enum values
        /// are read without regard to case.
        /// </summary>
        public enum Mode { Off, Fast, Slow }

        public class Station
        {
            public string Code { get; set; }
            public int Port { get; set; }
            public Mode Mode { get; set; }
            /// <summary>
            /// Starts empty; the two Ports params in GoodXml are expected to arrive as 8001 then
            /// 8002, in file order.
            /// </summary>
            public List<int> Ports { get; set; } = new List<int>();
            /// <summary>
            /// GoodXml has no Debug param, yet the second test expects exactly two errors, neither
            /// about Debug, so this attribute is what keeps its absence from being reported.
            /// </summary>
            [IgnoreCheck]
            public bool Debug { get; set; }
        }

        public class Limits
        {
            /// <summary>
            /// The limit attributes produce warnings, not errors: writing 6 here and three
            /// characters into Prefix adds one warning each, naming the limit 4 or 2, while the
            /// error count stays at two.
            /// </summary>
            [IntMaxValue(4)]
            public int Digits { get; set; }
            [StringMaxLength(2)]
            public string Prefix { get; set; }
        }

        public class TestConfig
        {
            /// <summary>
            /// The property names match the Section name attributes in GoodXml: Station, Limits,
            /// RetryText and Hidden.
            /// </summary>
            public Station Station { get; set; } = new Station();
            public Limits Limits { get; set; } = new Limits();
            public RetryText RetryText { get; set; } = new RetryText();
            /// <summary>
            /// Each Param of the Hidden section is expected to become one entry, in file order,
            /// whose Value is the param's value.
            /// </summary>
            public List<NotShownArticles> Hidden { get; set; } = new List<NotShownArticles>();
        }

        /// <summary>
        /// The second test edits this text literally: it removes the Code param and rewrites the
        /// values 15001, 4 and Я. Each of these values occurs once, so each Replace touches exactly
        /// one param.
        /// </summary>
        private const string GoodXml = @"<Settings>
  <Section name=""Station"">
    <Param name=""Code"" value=""FRI1"" />
    <Param name=""Port"" value=""15001"" />
    <Param name=""Mode"" value=""slow"" />
    <Param name=""Ports"" type=""Int32"" value=""8001"" />
    <Param name=""Ports"" type=""Int32"" value=""8002"" />
  </Section>
  <Section name=""Limits"">
    <Param name=""Digits"" value=""4"" />
    <Param name=""Prefix"" value=""Я"" />
  </Section>
  <Section name=""RetryText"">
    <Param name=""RetryGetData"" value=""try"" />
    <Param name=""EndAttemptGetData"" value=""end"" />
  </Section>
  <Section name=""Hidden"">
    <Param name=""Sauce"" value=""1001"" />
    <Param name=""Salt"" value=""1002"" />
  </Section>
</Settings>";

        [Fact]
        public void SettingsReader_FillsSectionsListsAndEnums_AndCheckFindsNothingInAGoodFile()
        {
            var config = new TestConfig();
            // ReadFromText fills config and returns the parsed XML; its Settings root element is
            // what the check takes.
            var xml = SettingsReader.ReadFromText(GoodXml, config);

            Assert.Equal("FRI1", config.Station.Code);
            Assert.Equal(15001, config.Station.Port);
            Assert.Equal(Mode.Slow, config.Station.Mode);
            Assert.Equal(new[] { 8001, 8002 }, config.Station.Ports);
            Assert.Equal("end", config.RetryText.EndAttemptGetData);
            Assert.Equal(new[] { "1001", "1002" }, config.Hidden.Select(h => h.Value));
            // The check compares the XML with the settings type, not with the filled instance.
            var check = SettingsReader.CheckAllParametersInXmlBySettings(typeof(TestConfig), xml.GetElementsByTagName("Settings").Item(0), "test.xml");
            Assert.Empty(check.Errors);
            Assert.Empty(check.Warnings);
        }

        [Fact]
        public void SettingsCheck_ReportsMissingParameterWrongValueAndLimitWarnings()
        {
            // Removes Code, makes Port non-numeric, raises Digits from 4 to 6 against its limit of
            // 4, and gives Prefix three characters against its limit of 2.
            var text = GoodXml.Replace(@"<Param name=""Code"" value=""FRI1"" />", "")
                .Replace(@"value=""15001""", @"value=""port""")
                .Replace(@"value=""4""", @"value=""6""")
                .Replace(@"value=""Я""", @"value=""ЯЯЯ""");
            // Reading is expected not to throw on these faults; the check that follows reports
            // them.
            var xml = SettingsReader.ReadFromText(text, new TestConfig());

            var check = SettingsReader.CheckAllParametersInXmlBySettings(typeof(TestConfig), xml.GetElementsByTagName("Settings").Item(0), "test.xml");

            Assert.Contains(check.Errors, e => e.Type == SettingsErrorInfo.TypeError.ParamIsNotFound && e.Message.Contains("Code"));
            Assert.Contains(check.Errors, e => e.Type == SettingsErrorInfo.TypeError.ValueIsNotCorrect && e.Message.Contains("Port"));
            // Exactly two errors, the missing Code and the bad Port; the limit breaches appear
            // only among the warnings.
            Assert.Equal(2, check.Errors.Count);
            Assert.Contains(check.Warnings, w => w.Message.Contains("Digits") && w.Message.Contains("4"));
            Assert.Contains(check.Warnings, w => w.Message.Contains("Prefix") && w.Message.Contains("2"));
        }

        /// <summary>
        /// One external mask with a {!} placeholder, one internal mask with a named placeholder,
        /// and retry texts using {TryCount} and {MaxRetryGetData}.
        /// </summary>
        private static ErrorParser Parser() => new ErrorParser(new ExceptionSettings
        {
            ExternalException = { new ExternalException { Name = "TerminalNotFound", Value = "Терминал {!} не найден" } },
            InternalException = { new InternalException { Name = "EmptyData", Value = "Повтор через {iikoDataFetchPauseSeconds} с" } },
            RetryText = new RetryText { RetryGetData = "Попытка {TryCount} из {MaxRetryGetData}", EndAttemptGetData = "Попытки закончились" }
        });

        [Fact]
        public void ErrorParser_FillsMasksAndKeepsUnknownNames()
        {
            var parser = Parser();
            // Lookup by name ignores case, so "terminalnotfound" finds TerminalNotFound, and the
            // argument replaces {!}.
            Assert.Equal("Терминал FRI1 не найден", parser.GetExternalErrorText("terminalnotfound", "FRI1"));
            // Without an argument the mask comes back unfilled.
            Assert.Equal("Терминал {!} не найден", parser.GetExternalErrorText("TerminalNotFound"));
            // A name with no mask is returned as the text itself.
            Assert.Equal("Other", parser.GetExternalErrorText("Other", "FRI1"));
            // The single argument fills the internal mask's placeholder whatever that placeholder
            // is named.
            Assert.Equal("Повтор через 60 с", parser.GetInternalErrorText("EmptyData", "60"));
            Assert.Equal("Попытка 3 из 10", parser.GetRetryText(3, 10));
            // Without a maximum, a fixed word is put where {MaxRetryGetData} stands.
            Assert.Equal("Попытка 3 из бесконечно", parser.GetRetryText(3));
            // The third argument selects the end text instead of the attempt text.
            Assert.Equal("Попытки закончились", parser.GetRetryText(10, 10, true));
            // With null settings the name is returned unchanged.
            Assert.Equal("TerminalNotFound", new ErrorParser(null).GetExternalErrorText("TerminalNotFound", "FRI1"));
        }

        [Fact]
        public void ComponentDefinitionHelper_RaisesCheckerChangedOnlyOnRealChange()
        {
            var checker = new ComponentChecker<IComponentDefinitionState>();
            var definition = new ComponentDefinition<IComponentDefinitionState>(new ComponentDefinitionState { Id = ComponentDefinitionStateId.Route });
            checker.AddComponentDefinition(definition);
            var changes = 0;
            // Subscribed after AddComponentDefinition, so adding the definition is not counted.
            checker.Changed += c => changes++;

            definition.Error("down");
            // The same error with the same message again is not a change, so the count stays at 1.
            definition.Error("down");
            Assert.Equal(1, changes);
            // Trace: a new message list raises the count to 2, the first Success to 3, and the
            // repeated Success leaves it at 3.
            definition.Error("down", "again");
            definition.Success();
            definition.Success();
            Assert.Equal(3, changes);
            Assert.Equal(Status.Success, checker.GetComponentDefinitionByStateId(ComponentDefinitionStateId.Route).State.Status);
        }

        [Fact]
        public void TerminalLoadingStatusHelper_GivesTextColourAndStepOfEachStatus()
        {
            // Each state's Id picks its step name, and its Status picks the text and colour: Error
            // gives #FF0000, Success gives #00FF00.
            var status = ComponentDefinitionStateHelper.FillPluginStatus(new IComponentDefinitionState[]
            {
                new ComponentDefinitionState { Id = ComponentDefinitionStateId.Route, Status = Status.Error, Messages = new[] { "TerminalCode is empty." } },
                new ComponentDefinitionState { Id = ComponentDefinitionStateId.iikoWeb, Status = Status.Success }
            });

            // The steps follow the order of the states given: Route first, then the other one.
            var steps = status.GetTerminalLoadingStatus();

            Assert.Equal("Проверка доступности плагина роутинга", steps[0].StepName);
            Assert.Equal("Ошибка", steps[0].StepText);
            Assert.Equal("#FF0000", steps[0].StepColor);
            Assert.Equal(new[] { "TerminalCode is empty." }, steps[0].Message);
            Assert.Equal("Получение списка продуктов и плана на кухню", steps[1].StepName);
            Assert.Equal("#00FF00", steps[1].StepColor);
            // A state without messages gives a null Message, not an empty array.
            Assert.Null(steps[1].Message);
        }
    }
}
