using System.Collections.Generic;
using System.Globalization;
using Spicy.App.Converters;
using Spicy.App.Models;
using Xunit;

namespace Spicy.Tests.Spicy
{
    /// <summary>
    /// The texts the players list and the game screen show for genders and levels.
    /// </summary>
    public class ConverterTests
    {
        [Theory]
        [InlineData(new[] { Gender.Female, Gender.Male }, "Men and Women")]
        [InlineData(new[] { Gender.Female }, "Women only")]
        [InlineData(new[] { Gender.Male }, "Men only")]
        [InlineData(new Gender[0], "None")]
        public void PlaysWithListReadsAsText(Gender[] genders, string text)
        {
            var converter = new GenderListStringConverter();
            Assert.Equal(text, converter.Convert(genders, typeof(string), null, CultureInfo.InvariantCulture));
            Assert.Equal(new List<Gender>(genders),
                converter.ConvertBack(text, typeof(Gender[]), null, CultureInfo.InvariantCulture));
        }

        [Theory]
        [InlineData(Gender.Male, "Man")]
        [InlineData(Gender.Female, "Woman")]
        public void GenderReadsAsManOrWoman(Gender gender, string text)
        {
            var converter = new GenderStringConverter();
            Assert.Equal(text, converter.Convert(gender, typeof(string), null, CultureInfo.InvariantCulture));
            Assert.Equal(gender, converter.ConvertBack(text, typeof(Gender), null, CultureInfo.InvariantCulture));
        }

        [Theory]
        [InlineData(0, "Platonic")]
        [InlineData(1, "Soft")]
        [InlineData(2, "Hard")]
        [InlineData(3, "Unknown")]
        public void LevelReadsAsItsName(int level, string text)
        {
            var converter = new TaskLevelStringConverter();
            Assert.Equal(text, converter.Convert(level, typeof(string), null, CultureInfo.InvariantCulture));
            Assert.Equal(level == 3 ? 0 : level, converter.ConvertBack(text, typeof(int), null, CultureInfo.InvariantCulture));
        }
    }
}
