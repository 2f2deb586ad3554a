/*
 * Builds the control template for AutoCompleteBox in code: a rounded background border, a grid
 * with the text box and a down-arrow glyph, and a popup holding the suggestion list. The PART_
 * names are registered in the template's name scope so AutoCompleteBox can find those parts by
 * name when the template is applied. Colours come from the BrYuzey, BrCizgi and BrMetin3 dynamic
 * resources, so they follow resource and theme changes at runtime.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Path = Avalonia.Controls.Shapes.Path;

namespace JalmeTor.KatalogExe;

public partial class App
{
    /// <summary>Otomatik tamamlama kutusu sablonu: yuvarlak kenarli kutu, yazi alani,
    /// ok simgesi ve altinda acilan oneri listesi.</summary>
    public static FuncControlTemplate<AutoCompleteBox> OtomatikTamamlamaSablonu { get; } =
        new((ebeveyn, kapsam) =>
        {
            // Drawn behind the input row; it supplies the visible frame, so the inner text box can
            // stay borderless and transparent.
            var kutu = new Border
            {
                Name = "Kutu",
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(10),
                [!Border.BackgroundProperty] = new DynamicResourceExtension("BrYuzey"),
                [!Border.BorderBrushProperty] = new DynamicResourceExtension("BrCizgi"),
            }.RegisterInNameScope(kapsam);

            // AutoCompleteBox looks this part up by the PART_TextBox name, so renaming it breaks
            // text entry and filtering.
            var metinKutusu = new TextBox
            {
                Name = "PART_TextBox",
                Classes = { "autoIc" },
                [Grid.ColumnProperty] = 0,
                Background = Brushes.Transparent,
                BorderThickness = new Thickness(0),
                Padding = new Thickness(14, 0, 4, 0),
                MinHeight = 42,
                VerticalContentAlignment = VerticalAlignment.Center,
            }.RegisterInNameScope(kapsam);
            // Template bindings pass font size, foreground, enabled state and watermark from the
            // owning AutoCompleteBox into the inner text box.
            metinKutusu.Bind(TemplatedControl.FontSizeProperty, (IBinding)new TemplateBinding(TemplatedControl.FontSizeProperty));
            metinKutusu.Bind(TemplatedControl.ForegroundProperty, (IBinding)new TemplateBinding(TemplatedControl.ForegroundProperty));
            metinKutusu.Bind(InputElement.IsEnabledProperty, (IBinding)new TemplateBinding(InputElement.IsEnabledProperty));
            // The source is AutoCompleteBox.WatermarkProperty and the target is
            // TextBox.WatermarkProperty, so the box's watermark shows inside the text box.
            metinKutusu.Bind(TextBox.WatermarkProperty, (IBinding)new TemplateBinding(AutoCompleteBox.WatermarkProperty));

            // The path draws a V 10 wide and 5 tall inside a 10x6 box, with stroke only. It
            // ignores hit testing so clicks reach the text box.
            var ok = new Path
            {
                [Grid.ColumnProperty] = 1,
                Width = 10,
                Height = 6,
                Data = Geometry.Parse("M 0 0 L 5 5 L 10 0"),
                StrokeThickness = 1.6,
                StrokeLineCap = PenLineCap.Round,
                Fill = Brushes.Transparent,
                Margin = new Thickness(4, 0, 14, 0),
                VerticalAlignment = VerticalAlignment.Center,
                IsHitTestVisible = false,
                [!Shape.StrokeProperty] = new DynamicResourceExtension("BrMetin3"),
            };

            // The star column gives the text box all the width left over after the arrow's auto
            // column, which is 10 + 4 + 14 = 28.
            var icerik = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition(1, GridUnitType.Star),
                    new ColumnDefinition(GridLength.Auto),
                },
                Children = { metinKutusu, ok },
            };

            // AutoCompleteBox fills this list with suggestions, found by its
            // PART_SelectingItemsControl name.
            var liste = new ListBox
            {
                Name = "PART_SelectingItemsControl",
                Background = Brushes.Transparent,
                BorderThickness = new Thickness(0),
            }.RegisterInNameScope(kapsam);

            // Opens below the box with left edges aligned. Light dismiss closes it on an outside
            // click, and MaxHeight caps the list at 320.
            var panel = new Popup
            {
                Name = "PART_Popup",
                Placement = PlacementMode.BottomEdgeAlignedLeft,
                IsLightDismissEnabled = true,
                Child = new Border
                {
                    BorderThickness = new Thickness(1),
                    CornerRadius = new CornerRadius(10),
                    MinWidth = 200,
                    MaxHeight = 320,
                    Padding = new Thickness(4),
                    BoxShadow = BoxShadows.Parse("0 8 20 0 #22000000"),
                    [!Border.BackgroundProperty] = new DynamicResourceExtension("BrYuzey"),
                    [!Border.BorderBrushProperty] = new DynamicResourceExtension("BrCizgi"),
                    Child = liste,
                },
            }.RegisterInNameScope(kapsam);
            // A TemplateBinding with no property binds to the templated AutoCompleteBox itself, so
            // the popup is placed relative to the whole control.
            panel.Bind(Popup.PlacementTargetProperty, (IBinding)new TemplateBinding());

            return new Grid
            {
                Children = { kutu, icerik, panel },
            };
        });
}
