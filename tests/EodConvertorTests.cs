using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Allabex.Budget.EODConvertors.convert_nach_201301;
using Allabex.Core.EOD.Models;
using Xunit;

namespace Allabex.Budget.EODConvertors.Tests
{
    public class EodConvertorTests
    {
        private const string Ns = "urn:test:charge201301";
        private const string Params = ",.f.,.f.,.f.,.f.,.f.";
        private static readonly XNamespace X = Ns;
        private static readonly XName Nil = XName.Get("nil", "http://www.w3.org/2001/XMLSchema-instance");

        private const string Header = "FK|201301|Allabex|1.0|0101|";

        private static readonly string[] N =
        {
            "N", "1", "40101810000000010001", "18210102010011000110", "45000000", "1", "101", "01.02.2013", "20.01.2013",
            "1500.50", "Налог", "7701234567", "Иванов И.И.", "770101001", "г. Москва", "4500 123456", "", "", "0101", "12345",
            "Постановление", "15", "10.01.2013", "Примечание", "01", "0", "", "", "12345678901", "643", "21", "4500123456"
        };

        private static readonly string[] P =
        {
            "P", "1", "18210102010011000110", "501", "16.01.2013", "17.01.2013", "1500,50", "Оплата", "7701234567", "Иванов И.И.",
            "770101001", "4500 123456", "г. Москва", "40817810000000000001", "30101810400000000225", "044525225", "Банк",
            "000000012345", "0"
        };

        public EodConvertorTests()
        {
            //Хост работает на русской системе
            CultureInfo.CurrentCulture = new CultureInfo("ru-RU");
        }

        //Строка записи с замененными полями
        private static string Line(string[] fields, params (int Index, string Value)[] changes)
        {
            var list = fields.ToList();
            foreach (var (index, value) in changes)
            {
                while (list.Count <= index) list.Add("");
                list[index] = value;
            }
            return string.Join("|", list);
        }

        //Вызов конвертера так, как его вызывает хост: файл в кодировке 1251 и XSD
        private static XElement Convert(string paramString, out string htmlReport, params string[] lines)
        {
            var convertor = new EodConvertor();
            string path = Path.GetTempFileName();
            try
            {
                File.WriteAllLines(path, lines, Encoding.GetEncoding(1251));
                XDocument xsd = XDocument.Parse("<xs:schema xmlns:xs='http://www.w3.org/2001/XMLSchema' targetNamespace='" + Ns + "'/>");
                return convertor.LoadToXDocFromXml(path, xsd, new DataSet(), paramString, out htmlReport).Root;
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void ConvertsHeaderChargesAndPaymentsIntoDocument()
        {
            string report;
            XElement root = Convert(Params, out report, Header, Line(N), Line(P));

            Assert.Equal(X + "CHARGE201301", root.Name);
            XElement ks = root.Element(X + "KS");
            Assert.Equal(new[] { "201301", "Allabex", "1.0", "0101", "" }, ks.Elements().Select(e => e.Value));
            Assert.Equal("true", (string)ks.Element(X + "DEP_NAME").Attribute(Nil));

            XElement n = root.Element(X + "N");
            Assert.Equal("0000000000000001", (string)n.Element(X + "N_EL_NUM"));
            Assert.Equal("2013-02-01", (string)n.Element(X + "N_DATE"));
            Assert.Equal("1500.50", (string)n.Element(X + "N_SUMMA"));
            Assert.Equal("Иванов И.И.", (string)n.Element(X + "N_PLAT_NAME"));
            Assert.Equal("0000000000012345", (string)n.Element(X + "N_CUID"));
            Assert.Equal("true", (string)n.Element(X + "N_PC_EL_NUM").Attribute(Nil));
            Assert.Null(n.Element(X + "N_ADMPR_STAT"));
            Assert.Equal("N_DOC_NUM", n.Elements().Reverse().Skip(1).First().Name.LocalName);

            XElement p = n.Element(X + "P");
            Assert.Equal("2013-01-16", (string)p.Element(X + "P_DATE"));
            Assert.Equal("1500.50", (string)p.Element(X + "P_SUMMA"));
            Assert.Equal("000000012345", (string)p.Element(X + "P_CUID"));

            Assert.StartsWith("<font color='#000080'>Используется конвертер: <b>convert_nach_201301(" + Params + ")</b>", report);
            Assert.EndsWith("<b>Конвертер отработал успешно</b></font>", report);
            Assert.DoesNotContain("Ошибка", report);
        }

        [Fact]
        public void ChargeDatesLongTextsAndAdmprStatFollowTheFormat()
        {
            string longText = new string('я', 300);
            int[] textFields = { 10, 12, 14, 15, 20, 23 };
            string line = Line(N, textFields.Select(i => (i, longText)).Concat(new[] { (7, "32.01.2013"), (8, ""), (9, ""), (32, "2") }).ToArray());

            string report;
            XElement n = Convert(Params, out report, Header, line).Element(X + "N");

            foreach (string name in new[] { "N_NAZN", "N_PLAT_NAME", "N_PLAT_ADDR", "N_PLAT_PASP", "N_OSN_DOC", "N_OSN_NOTE" })
            {
                Assert.Equal(250, n.Element(X + name).Value.Length);
            }
            Assert.Equal("true", (string)n.Element(X + "N_DATE").Attribute(Nil));
            Assert.Equal("true", (string)n.Element(X + "N_RDATE").Attribute(Nil));
            Assert.Equal("0", (string)n.Element(X + "N_SUMMA"));
            Assert.Equal("2", (string)n.Element(X + "N_ADMPR_STAT"));
        }

        [Fact]
        public void AnnotatesFieldsWithTheirPlaceInTheLine()
        {
            string nLine = Line(N);
            string pLine = Line(P);
            string report;
            XElement n = Convert(Params, out report, Header, nLine, pLine).Element(X + "N");
            XElement p = n.Element(X + "P");

            //Позиция символа '|' перед полем
            Func<string, int, int> pipeBefore = (line, field) =>
            {
                int position = -1;
                for (int k = 0; k < field; k++) position = line.IndexOf('|', position + 1);
                return position;
            };

            var elNum = n.Element(X + "N_EL_NUM").Annotation<EOD.LineInfoAnnotation>();
            Assert.Equal(1, elNum.LineNumber);
            Assert.Equal(1, elNum.LinePosition);
            Assert.Equal(17, elNum.Lenght);
            Assert.Equal(nLine, elNum.Text);

            var pcElNum = n.Element(X + "N_PC_EL_NUM").Annotation<EOD.LineInfoAnnotation>();
            Assert.Equal(pipeBefore(nLine, 16), pcElNum.LinePosition);
            Assert.Equal(1, pcElNum.Lenght);

            var pSumma = p.Element(X + "P_SUMMA").Annotation<EOD.LineInfoAnnotation>();
            Assert.Equal(2, pSumma.LineNumber);
            Assert.Equal(pipeBefore(pLine, 6), pSumma.LinePosition);
            Assert.Equal(8, pSumma.Lenght);
            Assert.Equal(pLine, pSumma.Text);

            Assert.True(n.Annotation<DataAnnotation>().Document);
            Assert.True(p.Annotation<DataAnnotation>().Document);
        }

        [Fact]
        public void ReportsBadLinesAndConvertsTheRest()
        {
            string report;
            XElement root = Convert(Params, out report,
                "FK|201301|Allabex|1.0|0101",
                Line(P),
                "X|строка",
                Line(N, (1, "2")),
                string.Join("|", P.Take(18)),
                Line(P, (6, "сто")),
                Line(P, (3, "kept")),
                string.Join("|", N.Take(31)),
                Line(P, (3, "dropped")),
                Line(N, (1, "3"), (9, "1500x")),
                Line(P, (3, "dropped")),
                Line(N, (1, "4")),
                Line(P, (3, "sumZ"), (18, "ноль")));

            Assert.Contains("Ошибка в строке №1: Неверный формат файла, информационных полей 5 (допустимое значение - 6 или 7).", report);
            Assert.Contains("Ошибка в строке №2: Неверный формат строки, строка должна начинаться с N", report);
            Assert.Contains("Ошибка в строке №3: Неверный формат файла, не соответствует формату!", report);
            Assert.Contains("Ошибка в строке №5: Неверный формат файла, информационных полей 18 (допустимое значение - 19).", report);
            Assert.Contains("Ошибка в строке №6: Неверный формат файла, сумма указано неверно, строка будет пропущена", report);
            Assert.Contains("Ошибка в строке №8: Неверный формат файла, информационных полей 31 (допустимое значение - 32 или 33).", report);
            Assert.Contains("Ошибка в строке №10: Неверный формат файла, сумма указано неверно, строка будет пропущена", report);
            Assert.Contains("Ошибка в строке №13: Неверный формат файла, сумма указано неверно, строка будет пропущена", report);
            Assert.Equal(9, report.Split("Ошибка").Length);
            Assert.EndsWith("Конвертер отработал успешно</b></font>", report);

            Assert.Equal("0101", (string)root.Element(X + "KS").Element(X + "DEP_NUM"));
            XElement[] n = root.Elements(X + "N").ToArray();
            Assert.Equal(new[] { "0000000000000002", "0000000000000004" }, n.Select(e => (string)e.Element(X + "N_EL_NUM")));
            Assert.Equal("kept", (string)Assert.Single(n[0].Elements(X + "P")).Element(X + "P_NUM"));
            Assert.Empty(n[1].Elements(X + "P"));
        }

        [Fact]
        public void ParameterStringSwitchesCuidAndNumberOptions()
        {
            string kod = DateTime.Now.ToString("yy") + "kod.45";
            string report;
            XElement root = Convert(",.f.,.f.,.t.,.t.,.t.", out report, Header, Line(N), Line(P), Line(N, (19, kod)));
            XElement[] n = root.Elements(X + "N").ToArray();

            Assert.Equal("1", (string)n[0].Element(X + "N_EL_NUM"));
            Assert.Equal("12345", (string)n[0].Element(X + "N_CUID"));
            Assert.Equal("12345", (string)n[0].Element(X + "P").Element(X + "P_CUID"));
            Assert.Equal("0000" + DateTime.Now.Year + "245", (string)n[1].Element(X + "N_CUID"));
        }

        [Fact]
        public void BaseUriIsTheSchemaTargetNamespace()
        {
            Assert.Equal("urn:a", EodConvertor.BaseUri(XDocument.Parse("<xs:schema xmlns:xs='http://www.w3.org/2001/XMLSchema' targetNamespace='urn:a'/>")));
            Assert.Equal("", EodConvertor.BaseUri(XDocument.Parse("<xs:schema xmlns:xs='http://www.w3.org/2001/XMLSchema'/>")));
        }

        [Theory]
        [InlineData("ru-RU")]
        [InlineData("en-US")]
        public void ToDecimalTakesEitherSeparatorInAnyCulture(string culture)
        {
            CultureInfo.CurrentCulture = new CultureInfo(culture);

            Assert.Equal(12.5m, "12.5".ToDecimal());
            Assert.Equal(12.5m, "12,5".ToDecimal());
            Assert.Equal(0m, ",".ToDecimal());
            Assert.Equal(-1m, "abc".ToDecimal());
            Assert.Equal("345", "00012345".Right(3));
        }
    }
}
