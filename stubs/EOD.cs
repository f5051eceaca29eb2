// Заглушка: замена типов из Allabex.Core (ядро хост-программы Allabex Budget, которой здесь нет).
// Только те члены, которые использует конвертер; хост читает эти аннотации у элементов документа.
namespace Allabex.Core.EOD.Models
{
    public class EOD
    {
        //Информация о местоположении значения в исходной строке файла
        public class LineInfoAnnotation
        {
            public int LineNumber { get; set; }
            public int LinePosition { get; set; }
            public int Lenght { get; set; }
            public string Text { get; set; }
        }
    }

    //Признак элемента-документа (N, P)
    public class DataAnnotation
    {
        public bool Document { get; set; }
    }
}
