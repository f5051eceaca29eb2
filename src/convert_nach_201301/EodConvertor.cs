using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using System.Xml.Schema;
using Allabex.Core.EOD.Models;
using EOD = Allabex.Core.EOD.Models.EOD;


namespace Allabex.Budget.EODConvertors.convert_nach_201301
{
    public class EodConvertor
    {
        //Регистрируем кодовые страницы (windows-1251) для .NET
        static EodConvertor()
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        }

        public XDocument LoadToXDocFromXml(string path, XDocument xsd, System.Data.DataSet sampleDs, string paramString, out string htmlReport)
        {
            XDocument xDoc = new XDocument();
            string nameConvertor = "convert_nach_201301";
            string htmlP = "<font color='#000080'>Используется конвертер: <b>" +
                           nameConvertor +
                           "(" +
                           paramString +
                           ")</b></font><br>";
            htmlReport = htmlP;
            string htmlEndOfLine = "<br>";


            // Определяем XML-пространство имен файла - беря его из XSD
            string baseUri = BaseUri(xsd);

            bool isImpCuidAsNumber = false;
            bool isNotExpansionWithZeroCuid = false;
            bool isImpCuidWithoutStructCUID = false;

            string[] array = paramString.Split(',');

            if (array.Length >= 2)
            {
                bool comisCharRightTrimCUID = array[1] == ".t.";
            }

            if (array.Length >= 3)
            {
                bool comisCharLeftTrimZero = array[2] == ".t.";
            }

            if (array.Length >= 4 && array[3] == ".t.")
            {
                isImpCuidAsNumber = true;
            }

            if (array.Length >= 5 && array[4] == ".t.")
            {
                isNotExpansionWithZeroCuid = true;
            }

            if (array.Length >= 6 && array[5] == ".t.")
            {
                isImpCuidWithoutStructCUID = true;
            }

           


            //Открываем файл для чтения
            using (StreamReader sr = new StreamReader(path, Encoding.GetEncoding(1251)))
            {
                int lineNumber = 0;

                //Создаем элемент из заголовка файла
                XElement heading = new XElement(XName.Get("KS", baseUri));

                XElement result =
                   new XElement(XName.Get("CHARGE201301", baseUri), heading);
                xDoc.Add(result);



                XElement doc = null;
                //Пока не достигли конца файла
                while (!sr.EndOfStream)
                {
                    //Читаем строку
                    string line = sr.ReadLine();
                    lineNumber++;

                    if (String.IsNullOrEmpty(line)) continue;

                    //Если строка является заголовком, то парсим заголовок
                    if (lineNumber == 1)
                    {
                        string[] enline = line.Split('|');

                        if (enline.Count() != 6 && enline.Count() != 7)
                        {
                            htmlReport += "   Ошибка в строке №" + lineNumber + ": Неверный формат файла, информационных полей " + enline.Count() + " (допустимое значение - 6 или 7)." + htmlEndOfLine;
                        }

                        
                        AddElement(heading, "NUM_VER", enline[1].Trim(), baseUri);
                        AddElement(heading, "PROG_NAME", enline[2].Trim(), baseUri);
                        AddElement(heading, "PROG_VER", enline[3].Trim(), baseUri);
                        AddElement(heading, "DEP_NUM", enline[4].Trim(), baseUri);
                        AddElement(heading, "DEP_NAME", "", baseUri);
                    }
                    else
                    {
                        //Если строка не заголовок
                        string[] enline = line.Split('|');
                        //Создадим список для хранения позиций
                        List<int>
                            positions = new List<int>();
                        if (line != null)
                        {
                            int index = 0;
                            while (index != -1)
                            {
                                positions.Add(index);
                                //А теперь ищем следующую позицию
                                index = line.IndexOf('|', index + 1);
                            }
                        }
                        else continue;


                        if (!(enline[0].Equals("N") || enline[0].Equals("P")))
                        {
                            htmlReport += "   Ошибка в строке №" + lineNumber + ": Неверный формат файла, не соответствует формату!" +
                                          htmlEndOfLine;
                            doc = null;
                            continue;
                        }

                        //Равно N
                        if (enline[0].Equals("N"))
                        {
                            if (enline.Count() != 32 && enline.Count() != 33)
                            {
                                htmlReport += "   Ошибка в строке №" + lineNumber + ": Неверный формат файла, информационных полей " +
                                              enline.Count() + " (допустимое значение - 32 или 33)." + htmlEndOfLine;
                                doc = null;
                                continue;
                            }
                            //Создаем новый элемент
                            doc = new XElement(XName.Get("N", baseUri));

                            //N_EL_NUM
                            if (isNotExpansionWithZeroCuid)
                            {
                                AddElement(doc, "N_EL_NUM", enline[1].Trim(), baseUri);
                            }
                            else
                            {
                                string newEl = "0000000000000000" + enline[1].Trim();
                                AddElement(doc, "N_EL_NUM", newEl.Right(16), baseUri);
                            }


                            //N_BACC
                            AddElement(doc, "N_BACC", enline[2].Trim(), baseUri);

                            //N_KBK
                            AddElement(doc, "N_KBK", enline[3].Trim(), baseUri);

                            //N_OKATO
                            AddElement(doc, "N_OKATO", enline[4].Trim(), baseUri);

                            //N_TYPE
                            AddElement(doc, "N_TYPE", Int32.Parse(enline[5].Trim()), baseUri);

                            //N_NUM
                            AddElement(doc, "N_NUM", enline[6].Trim(), baseUri);

                            //N_DATE
                            DateTime dt;
                            AddElement(doc, "N_DATE", DateTime.TryParse(enline[7].Trim(), out dt) ? dt.ToString("yyyy-MM-dd") : "", baseUri);

                            //N_RDATE
                            AddElement(doc, "N_RDATE", DateTime.TryParse(enline[8].Trim(), out dt) ? dt.ToString("yyyy-MM-dd") : "", baseUri);

                            //N_SUMMA
                            decimal summa = String.IsNullOrEmpty(enline[9].Trim()) ? 0 : enline[9].Trim().ToDecimal();
                            if (summa == -1)
                            {
                                htmlReport += "   Ошибка в строке №" + lineNumber + ": Неверный формат файла, сумма указано неверно, строка будет пропущена " + htmlEndOfLine;
                                doc = null;
                                continue;
                            }
                            AddElement(doc, "N_SUMMA", summa, baseUri);

                            //N_NAZN
                            if (enline[10].Trim().Length > 250)
                            {
                                AddElement(doc, "N_NAZN", enline[10].Trim().Substring(0, 250), baseUri);
                            }
                            else
                            {
                                AddElement(doc, "N_NAZN", enline[10].Trim(), baseUri);
                            }

                            //N_PLAT_INN
                            AddElement(doc, "N_PLAT_INN", enline[11].Trim(), baseUri);
                           

                            //N_PLAT_NAME
                            if (enline[12].Trim().Length > 250)
                            {
                                AddElement(doc, "N_PLAT_NAME", enline[12].Trim().Substring(0, 250), baseUri);
                            }
                            else
                            {
                                AddElement(doc, "N_PLAT_NAME", enline[12].Trim(), baseUri);
                            }
                            //N_PLAT_CPP
                            AddElement(doc, "N_PLAT_CPP", enline[13].Trim(), baseUri);

                            //N_PLAT_ADDR
                            if (enline[14].Trim().Length > 250)
                            {
                                AddElement(doc, "N_PLAT_ADDR", enline[14].Trim().Substring(0, 250), baseUri);
                            }
                            else
                            {
                                AddElement(doc, "N_PLAT_ADDR", enline[14].Trim(), baseUri);
                            }
                            //N_PLAT_PASP
                            if (enline[15].Trim().Length > 250)
                            {
                                AddElement(doc, "N_PLAT_PASP", enline[15].Trim().Substring(0, 250), baseUri);
                            }
                            else
                            {
                                AddElement(doc, "N_PLAT_PASP", enline[15].Trim(), baseUri);
                            }
                            //N_PC_EL_NUM
                            AddElement(doc, "N_PC_EL_NUM", enline[16].Trim(), baseUri);

                            //N_AN_PR
                            AddElement(doc, "N_AN_PR", enline[17].Trim(), baseUri);

                            //N_DEP_NUM
                            AddElement(doc, "N_DEP_NUM", enline[18].Trim(), baseUri);

                            //N_CUID
                            if (enline[19].Trim().Length >= 1 && enline[19].Trim().Length <= 16 && !isImpCuidAsNumber)
                            {
                                string newEl = "0000000000000000" + enline[19].Trim();
                                AddElement(doc, "N_CUID", newEl.Right(16), baseUri);
                            }
                            else
                            {
                                var cuid = enline[19].Trim();
                                cuid = cuid.Replace('k', 'к').Replace('o', 'о').Replace('d', 'д').Replace('K', 'К').Replace('O', 'О').Replace('D', 'Д');
                                if (cuid.ToUpper().Contains("КОД"))
                                {
                                    cuid = cuid.ToUpper();
                                    cuid = cuid.Replace(";", string.Empty).Replace(".", string.Empty).Replace("-", string.Empty).Replace(",", string.Empty).Replace("^", string.Empty).Replace(";", string.Empty).Replace(":", string.Empty);
                                    string skCode = string.Format("{0}КОД", DateTime.Now.ToString("yy"));
                                    if (cuid.Contains(skCode))
                                    {
                                        cuid = string.Format("{0}2{1}", DateTime.Now.Year, cuid.Replace(skCode, string.Empty)).PadLeft(11, '0');
                                    }
                                }

                                AddElement(doc, "N_CUID", cuid, baseUri);
                            }
                          
                            //N_OSN_DOC
                            if (enline[20].Trim().Length > 250)
                            {
                                AddElement(doc, "N_OSN_DOC", enline[20].Trim().Substring(0, 250), baseUri);
                            }
                            else
                            {
                                AddElement(doc, "N_OSN_DOC", enline[20].Trim(), baseUri);
                            }
                          
                            //N_OSN_NUM
                            AddElement(doc, "N_OSN_NUM", enline[21].Trim(), baseUri);
                          

                            //N_OSN_DATE
                            AddElement(doc, "N_OSN_DATE", DateTime.TryParse(enline[22].Trim(), out dt) ? dt.ToString("yyyy-MM-dd") : "", baseUri);
                           

                            //N_OSN_NOTE
                            if (enline[23].Trim().Length > 250)
                            {
                                AddElement(doc, "N_OSN_NOTE", enline[23].Trim().Substring(0, 250), baseUri);
                            }
                            else
                            {
                                AddElement(doc, "N_OSN_NOTE", enline[23].Trim(), baseUri);
                            }
                         
                            //N_STATUS
                            AddElement(doc, "N_STATUS", enline[24].Trim(), baseUri);

                            //N_UIN
                            AddElement(doc, "N_UIN", enline[25].Trim(), baseUri);
                           
                            //N_EIP1
                            AddElement(doc, "N_EIP1", enline[26].Trim(), baseUri);
                            
                            //N_EIP2
                            AddElement(doc, "N_EIP2", enline[27].Trim(), baseUri);
                            
                            //N_SNILS
                            AddElement(doc, "N_SNILS", enline[28].Trim(), baseUri);

                            //N_CITIZENSHIP
                            AddElement(doc, "N_CITIZENSHIP", enline[29].Trim(), baseUri);

                            //N_DOC_TYPE
                            AddElement(doc, "N_DOC_TYPE", enline[30].Trim(), baseUri);

                            //N_DOC_NUM
                            AddElement(doc, "N_DOC_NUM", enline[31].Trim(), baseUri);

                            if (enline.Count() == 33)
                            {
                                AddElement(doc, "N_ADMPR_STAT", enline[32].Trim(), baseUri);
                            }

                            //Добавляем информацию об строке, в которой был найден данных элемент
                            for (int i = 0; i < doc.Elements().Count(); i++)
                            {
                                //Получение элемента
                                XElement element = doc.Elements().ElementAt(i);
                                String value = element.Value;

                                //Создание аннотации с информацией о местоположении
                                EOD.LineInfoAnnotation info =
                                    new EOD.LineInfoAnnotation
                                    {
                                        LineNumber = lineNumber - 1,
                                        LinePosition = positions[i + 1],
                                        Lenght = string.IsNullOrEmpty(value)?1:value.Length+1,
                                        Text = line
                                    };

                                element.AddAnnotation(info);
                            }

                            doc.AddAnnotation(new DataAnnotation() { Document = true });

                            result.Add(doc);
                        }
                        //Равно P
                        if (enline[0].Equals("P"))
                        {

                            if (lineNumber == 2)
                            {
                                htmlReport += "   Ошибка в строке №" + lineNumber + ": Неверный формат строки, строка должна начинаться с N " +
                                               htmlEndOfLine;
                            }
                            else
                            {
                                if (enline.Count() != 19)
                                {
                                    htmlReport += "   Ошибка в строке №" + lineNumber + ": Неверный формат файла, информационных полей " +
                                                  enline.Count() + " (допустимое значение - 19)." + htmlEndOfLine;
                                    continue;
                                }

                                decimal sum = enline[6].Trim().ToDecimal();

                                if (sum == -1)
                                {
                                    htmlReport += "   Ошибка в строке №" + lineNumber + ": Неверный формат файла, сумма указано неверно, строка будет пропущена " + htmlEndOfLine;
                                    continue;
                                }

                                XElement p1 = new XElement(XName.Get("P", baseUri));


                                //P_TYPE
                                AddElement(p1, "P_TYPE", enline[1].Trim(), baseUri);

                                //P_KBK
                                AddElement(p1, "P_KBK", enline[2].Trim(), baseUri);

                                //P_NUM
                                AddElement(p1, "P_NUM", enline[3].Trim(), baseUri);

                                //P_DATE
                                DateTime dt;
                                AddElement(p1, "P_DATE", DateTime.TryParse(enline[4].Trim(), out dt) ? dt.ToString("yyyy-MM-dd") : "", baseUri);

                                //P_PDATE
                                AddElement(p1, "P_PDATE", DateTime.TryParse(enline[5].Trim(), out dt) ? dt.ToString("yyyy-MM-dd") : "", baseUri);

                                //P_SUMMA
                                AddElement(p1, "P_SUMMA", sum, baseUri);

                                //P_NAZN
                                AddElement(p1, "P_NAZN", enline[7].Trim(), baseUri);

                                //P_PLAT_INN
                                AddElement(p1, "P_PLAT_INN", enline[8].Trim(), baseUri);

                                //P_PLAT_NAME
                                AddElement(p1, "P_PLAT_NAME", enline[9].Trim(), baseUri);

                                //P_PLAT_CPP
                                AddElement(p1, "P_PLAT_CPP", enline[10].Trim(), baseUri);

                                //P_PLAT_PASP
                                AddElement(p1, "P_PLAT_PASP", enline[11].Trim(), baseUri);

                                //P_PLAT_ADDRESS
                                AddElement(p1, "P_PLAT_ADDRESS", enline[12].Trim(), baseUri);

                                //P_PLAT_RS
                                AddElement(p1, "P_PLAT_RS", enline[13].Trim(), baseUri);

                                //P_PLAT_KS
                                AddElement(p1, "P_PLAT_KS", enline[14].Trim(), baseUri);

                                //P_PLAT_BIC
                                AddElement(p1, "P_PLAT_BIC", enline[15].Trim(), baseUri);

                                //P_PLAT_BANK
                                AddElement(p1, "P_PLAT_BANK", enline[16].Trim(), baseUri);


                                //P_CUID
                                if (isImpCuidWithoutStructCUID)
                                {
                                    AddElement(p1, "P_CUID", Convert.ToInt64(enline[17].Trim()).ToString(), baseUri);
                                }
                                else
                                {
                                    AddElement(p1, "P_CUID", enline[17].Trim(), baseUri);
                                }

                                //P_SUMMA_Z
                                decimal summaZ = String.IsNullOrEmpty(enline[18].Trim()) ? 0 : enline[18].Trim().ToDecimal();
                                if (summaZ == -1)
                                {
                                    htmlReport += "   Ошибка в строке №" + lineNumber + ": Неверный формат файла, сумма указано неверно, строка будет пропущена " + htmlEndOfLine;
                                    continue;
                                }
                                AddElement(p1, "P_SUMMA_Z", summaZ, baseUri);

                                //Добавляем информацию об строке, в которой был найден данных элемент
                                for (int i = 0; i < p1.Elements().Count(); i++)
                                {
                                    //Получение элемента
                                    XElement element = p1.Elements().ElementAt(i);
                                    String value = element.Value;

                                    //Создание аннотации с информацией о местоположении
                                    EOD.LineInfoAnnotation info =
                                        new EOD.LineInfoAnnotation
                                        {
                                            LineNumber = lineNumber - 1,
                                            LinePosition = positions[i + 1],
                                            Lenght = string.IsNullOrEmpty(value) ? 1 : value.Length + 1,
                                            Text = line
                                        };

                                    element.AddAnnotation(info);
                                }

                                p1.AddAnnotation(new DataAnnotation() { Document = true });

                                if(doc != null)
                                    doc.Add(p1);
                            }
                        }
                    }
                }
            }
            htmlReport = htmlReport + "<font color='#008000'><b>Конвертер отработал успешно</b></font>"; 

            return xDoc;
        }

        #region Статические методы

        //Метод получения базового URI из XSD
        public static string BaseUri(XDocument xsd)
        {
            var schema = XmlSchema.Read(xsd.CreateReader(), null);
            return schema.TargetNamespace ?? "";
        }

        #region AddElement
        //Метод добавления элемента файла
        private static void AddElement(XElement parent, String name, Object value, String ns)
        {
            XElement elementBase = new XElement(XName.Get(name, ns), value);
            bool isNil = false;

            if (value == null)
                isNil = true;
            if ((value is string) && string.IsNullOrEmpty((string)value))
                isNil = true;

            if (isNil)
            {
                //Если элемент без значения
                XAttribute nilAttribute = new XAttribute(XName.Get("nil", "http://www.w3.org/2001/XMLSchema-instance"), "true");
                elementBase.Add(nilAttribute);
            }

            parent.Add(elementBase);
        }
        #endregion

        #endregion
    }

    //Класс для хранения библиотечных функций
    public static class Utils
    {
        public static decimal ToDecimal(this String number)
        {
            if (number == "." || number == ",")
                return 0;

            try
            {
                switch (CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator)
                {
                    case ".":
                        return Convert.ToDecimal(number.Replace(",", "."));
                    case ",":
                        return Convert.ToDecimal(number.Replace(".", ","));
                    default:
                        return 0;
                }
            }
            catch
            {
                return -1;
            }
        }

        public static String Right(this String value, int length)
        {
            return value.Substring(value.Length - length);
        }
    }
}
