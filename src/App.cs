/*
 * Sets up the application's look in code. It pins the requested theme variant to light and adds
 * the Fluent theme. It then registers a light and a dark dictionary that map the same twenty brush
 * keys to builders from ThemeBuilders. After that it appends styles for buttons, toggles, text
 * inputs, lists, drop-downs, the autocomplete box and tooltips. Most of these reach into control
 * templates and take brushes from those keys through dynamic resource lookups, so switching the
 * theme variant repaints them. Styles are appended after the Fluent theme, and when several
 * matching styles set the same property the one added later wins, so each state style sits after
 * the base style it overrides.
 */
using System;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Data.Core;
using Avalonia.Data.Core.Plugins;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Markup.Xaml.Templates;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Controls.Primitives;
using Avalonia.Layout;
using Avalonia.Input;
using Avalonia.Styling;
using Avalonia.Themes.Fluent;

namespace JalmeTor.KatalogExe
{
    public partial class App : Application
    {
        /// <summary>
        /// These fixed brushes are shared by many setters below. Because they are immutable, one
        /// instance can serve every control that uses it. Unlike the Br keys, they do not follow
        /// the theme variant, so they look the same in light and dark.
        /// </summary>
        private static readonly IBrush White = new ImmutableSolidColorBrush(0xFFFFFFFFu);
        /// <summary>
        /// The alpha byte is zero, so this brush paints nothing. Unlike a null background, a
        /// transparent one still lets the empty area take pointer input, which keeps transparent
        /// buttons and toggles clickable across their whole padded area.
        /// </summary>
        private static readonly IBrush Clear = new ImmutableSolidColorBrush(0x00FFFFFFu);
        /// <summary>
        /// Used only for the disabled 'ana' button, in place of a theme key, so disabled primary
        /// buttons look the same in both variants.
        /// </summary>
        private static readonly IBrush DisabledAccent = new ImmutableSolidColorBrush(0xFFA5B4FCu);
        /// <summary>
        /// Red and DarkRed drive only the 'barkirmizi' toolbar button, at rest and on hover.
        /// </summary>
        private static readonly IBrush Red = new ImmutableSolidColorBrush(0xFFF87171u);
        private static readonly IBrush DarkRed = new ImmutableSolidColorBrush(0xFF7F1D1Du);

        /// <summary>
        /// Shorthand so that each setter list reads as property and value pairs. The value object
        /// is stored as given, so the shared static brushes stay shared across every style.
        /// </summary>
        private static Setter Set(AvaloniaProperty property, object? value) => new Setter(property, value);

        /// <summary>
        /// Wraps the key in a DynamicResourceExtension. The setter then resolves the brush from the
        /// styled control's resource lookup at the point of use, not here. It resolves again when
        /// the resources or the active theme variant change, so these setters never capture a brush
        /// early.
        /// </summary>
        private static Setter SetResource(AvaloniaProperty property, string key) =>
            new Setter(property, new DynamicResourceExtension(key));

        /// <summary>
        /// Builds a new Cursor on every call, so each style that sets the hand pointer holds its
        /// own Cursor object rather than sharing one.
        /// </summary>
        private static Cursor Hand() => new Cursor(StandardCursorType.Hand);

        /// <summary>
        /// Resources is replaced, not merged, so anything the application held in Resources before
        /// this call is no longer reachable through it. Styles are only appended, so a second call
        /// would add the Fluent theme and every style below a second time.
        /// </summary>
        private void PopulateTheme()
        {
            // Pins the application to the light variant. The dark dictionary is consulted only
            // where Dark is requested, on the application or on part of the visual tree.
            RequestedThemeVariant = ThemeVariant.Light;
            // FluentTheme is added first so that every style appended below comes after it and
            // wins wherever both set the same property on the same element.
            Styles.Add(new FluentTheme());

            // The dictionary itself is marked as the light variant through IThemeVariantProvider,
            // and it is also added under the light key in ThemeDictionaries below.
            var light = new ResourceDictionary();
            ((IThemeVariantProvider)light).Key = ThemeVariant.Light;
            // AddDeferred stores a builder instead of a brush. The builder runs the first time the
            // key is looked up, so brushes for a variant that is never shown are never built.
            // These twenty keys must match the dark dictionary one for one, because the styles
            // name a key without knowing which variant will answer it.
            light.AddDeferred("BrAna", ThemeBuilders.LightAna);
            light.AddDeferred("BrAnaKoyu", ThemeBuilders.LightAnaKoyu);
            light.AddDeferred("BrAnaSis", ThemeBuilders.LightAnaSis);
            light.AddDeferred("BrYuzey", ThemeBuilders.LightYuzey);
            light.AddDeferred("BrYuzey2", ThemeBuilders.LightYuzey2);
            light.AddDeferred("BrYuzey3", ThemeBuilders.LightYuzey3);
            light.AddDeferred("BrMetin", ThemeBuilders.LightMetin);
            light.AddDeferred("BrMetin2", ThemeBuilders.LightMetin2);
            light.AddDeferred("BrMetin3", ThemeBuilders.LightMetin3);
            light.AddDeferred("BrCizgi", ThemeBuilders.LightCizgi);
            light.AddDeferred("BrCizgi2", ThemeBuilders.LightCizgi2);
            light.AddDeferred("BrHata", ThemeBuilders.LightHata);
            light.AddDeferred("BrHataSis", ThemeBuilders.LightHataSis);
            light.AddDeferred("BrOk", ThemeBuilders.LightOk);
            light.AddDeferred("BrOkSis", ThemeBuilders.LightOkSis);
            light.AddDeferred("BrUyari", ThemeBuilders.LightUyari);
            light.AddDeferred("BrBar", ThemeBuilders.LightBar);
            light.AddDeferred("BrBarMetin", ThemeBuilders.LightBarMetin);
            light.AddDeferred("BrBarVurgu", ThemeBuilders.LightBarVurgu);
            light.AddDeferred("BrBarHover", ThemeBuilders.LightBarHover);

            var dark = new ResourceDictionary();
            ((IThemeVariantProvider)dark).Key = ThemeVariant.Dark;
            // Each entry uses the same key as the light dictionary, paired with the Dark builder
            // of the same suffix. A key added to one dictionary needs a twin here, or lookups for
            // it in the other variant find no theme entry.
            dark.AddDeferred("BrAna", ThemeBuilders.DarkAna);
            dark.AddDeferred("BrAnaKoyu", ThemeBuilders.DarkAnaKoyu);
            dark.AddDeferred("BrAnaSis", ThemeBuilders.DarkAnaSis);
            dark.AddDeferred("BrYuzey", ThemeBuilders.DarkYuzey);
            dark.AddDeferred("BrYuzey2", ThemeBuilders.DarkYuzey2);
            dark.AddDeferred("BrYuzey3", ThemeBuilders.DarkYuzey3);
            dark.AddDeferred("BrMetin", ThemeBuilders.DarkMetin);
            dark.AddDeferred("BrMetin2", ThemeBuilders.DarkMetin2);
            dark.AddDeferred("BrMetin3", ThemeBuilders.DarkMetin3);
            dark.AddDeferred("BrCizgi", ThemeBuilders.DarkCizgi);
            dark.AddDeferred("BrCizgi2", ThemeBuilders.DarkCizgi2);
            dark.AddDeferred("BrHata", ThemeBuilders.DarkHata);
            dark.AddDeferred("BrHataSis", ThemeBuilders.DarkHataSis);
            dark.AddDeferred("BrOk", ThemeBuilders.DarkOk);
            dark.AddDeferred("BrOkSis", ThemeBuilders.DarkOkSis);
            dark.AddDeferred("BrUyari", ThemeBuilders.DarkUyari);
            dark.AddDeferred("BrBar", ThemeBuilders.DarkBar);
            dark.AddDeferred("BrBarMetin", ThemeBuilders.DarkBarMetin);
            dark.AddDeferred("BrBarVurgu", ThemeBuilders.DarkBarVurgu);
            dark.AddDeferred("BrBarHover", ThemeBuilders.DarkBarHover);

            // The outer dictionary holds no brushes of its own. A lookup for a Br key goes through
            // ThemeDictionaries and takes the entry whose variant matches the actual theme variant
            // of the control asking.
            var resources = new ResourceDictionary();
            resources.ThemeDictionaries.Add(ThemeVariant.Light, light);
            resources.ThemeDictionaries.Add(ThemeVariant.Dark, dark);
            // Assigning the whole dictionary at once means every Br key becomes visible to the
            // dynamic resource setters at the same moment.
            Resources = resources;

            // A local alias for the application's Styles collection. Every Add below appends to
            // it, so the order of these calls is also their order of precedence.
            Styles styles = Styles;

            // Primary button
            styles.Add(new Style(x => x.OfType<Button>().Class("ana"))
            {
                Setters =
                {
                    Set(TemplatedControl.ForegroundProperty, White),
                    Set(TemplatedControl.PaddingProperty, new Thickness(18, 10, 18, 10)),
                    Set(TemplatedControl.FontSizeProperty, 14d),
                    Set(TemplatedControl.FontWeightProperty, FontWeight.SemiBold),
                    Set(TemplatedControl.CornerRadiusProperty, new CornerRadius(10)),
                    Set(InputElement.CursorProperty, Hand()),
                }
            });
            // Template() steps into the button's control template, so this style colours the
            // ContentPresenter inside the template rather than the Button itself. It matches every
            // ContentPresenter in that template. Background and border brushes are set on the
            // presenter directly, because a value given to the Button does not reach a presenter
            // whose brush is set by a template style.
            styles.Add(new Style(x => x.OfType<Button>().Class("ana").Template().OfType<ContentPresenter>())
            {
                Setters =
                {
                    SetResource(ContentPresenter.BackgroundProperty, "BrAna"),
                    SetResource(ContentPresenter.BorderBrushProperty, "BrAna"),
                    Set(ContentPresenter.ForegroundProperty, White),
                    Set(ContentPresenter.CornerRadiusProperty, new CornerRadius(10)),
                }
            });
            // Hover and pressed, in the next style, both use BrAnaKoyu, so pressing shows no
            // change beyond hover. White text is repeated on each state so that the state styles
            // keep the foreground the base style sets.
            styles.Add(new Style(x => x.OfType<Button>().Class("ana").Class(":pointerover").Template().OfType<ContentPresenter>())
            {
                Setters =
                {
                    SetResource(ContentPresenter.BackgroundProperty, "BrAnaKoyu"),
                    SetResource(ContentPresenter.BorderBrushProperty, "BrAnaKoyu"),
                    Set(ContentPresenter.ForegroundProperty, White),
                }
            });
            // This style comes after the hover style. When the pointer is over the button and
            // pressing it, both match, but they set identical brushes, so the order does not
            // change the result.
            styles.Add(new Style(x => x.OfType<Button>().Class("ana").Class(":pressed").Template().OfType<ContentPresenter>())
            {
                Setters =
                {
                    SetResource(ContentPresenter.BackgroundProperty, "BrAnaKoyu"),
                    SetResource(ContentPresenter.BorderBrushProperty, "BrAnaKoyu"),
                    Set(ContentPresenter.ForegroundProperty, White),
                }
            });
            // The disabled primary button shows white text on the fixed DisabledAccent brush in
            // either variant. Because it is added after the hover and pressed styles, it wins over
            // them wherever both match.
            styles.Add(new Style(x => x.OfType<Button>().Class("ana").Class(":disabled").Template().OfType<ContentPresenter>())
            {
                Setters =
                {
                    Set(ContentPresenter.BackgroundProperty, DisabledAccent),
                    Set(ContentPresenter.BorderBrushProperty, DisabledAccent),
                    Set(ContentPresenter.ForegroundProperty, White),
                }
            });

            // Secondary button
            styles.Add(new Style(x => x.OfType<Button>().Class("ikincil"))
            {
                Setters =
                {
                    SetResource(TemplatedControl.ForegroundProperty, "BrMetin"),
                    Set(TemplatedControl.PaddingProperty, new Thickness(14, 8, 14, 8)),
                    Set(TemplatedControl.CornerRadiusProperty, new CornerRadius(10)),
                    Set(TemplatedControl.FontSizeProperty, 13d),
                }
            });
            // Unlike 'ana', the 'ikincil' presenter gets a 1-pixel BrCizgi border on a BrYuzey2
            // fill. BrMetin is set as the foreground both on the button and on the presenter.
            styles.Add(new Style(x => x.OfType<Button>().Class("ikincil").Template().OfType<ContentPresenter>())
            {
                Setters =
                {
                    SetResource(ContentPresenter.BackgroundProperty, "BrYuzey2"),
                    SetResource(ContentPresenter.BorderBrushProperty, "BrCizgi"),
                    SetResource(ContentPresenter.ForegroundProperty, "BrMetin"),
                    Set(ContentPresenter.CornerRadiusProperty, new CornerRadius(10)),
                    Set(ContentPresenter.BorderThicknessProperty, new Thickness(1)),
                }
            });
            // Only hover is restyled for 'ikincil': the fill moves to BrYuzey3 and the border to
            // BrCizgi2. Pressed and disabled states get no setters from this method.
            styles.Add(new Style(x => x.OfType<Button>().Class("ikincil").Class(":pointerover").Template().OfType<ContentPresenter>())
            {
                Setters =
                {
                    SetResource(ContentPresenter.BackgroundProperty, "BrYuzey3"),
                    SetResource(ContentPresenter.BorderBrushProperty, "BrCizgi2"),
                    SetResource(ContentPresenter.ForegroundProperty, "BrMetin"),
                }
            });

            // Small icon button
            styles.Add(new Style(x => x.OfType<Button>().Class("minik"))
            {
                Setters =
                {
                    SetResource(TemplatedControl.ForegroundProperty, "BrMetin3"),
                    Set(TemplatedControl.PaddingProperty, new Thickness(6, 0, 6, 0)),
                    Set(Layoutable.MinWidthProperty, 26d),
                    Set(Layoutable.HeightProperty, 28d),
                    Set(TemplatedControl.FontSizeProperty, 16d),
                    Set(TemplatedControl.FontWeightProperty, FontWeight.SemiBold),
                    Set(TemplatedControl.CornerRadiusProperty, new CornerRadius(6)),
                    Set(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center),
                    Set(InputElement.CursorProperty, Hand()),
                }
            });
            // The 'minik' button is sized for a single glyph. It has Height 28 with zero vertical
            // padding, and MinWidth 26 with 6 pixels of padding on each side, so at its narrowest
            // 26 − 12 = 14 pixels remain for content at font size 16. The presenter starts
            // transparent, so at rest only the BrMetin3 glyph shows.
            styles.Add(new Style(x => x.OfType<Button>().Class("minik").Template().OfType<ContentPresenter>())
            {
                Setters =
                {
                    Set(ContentPresenter.BackgroundProperty, Clear),
                    Set(ContentPresenter.BorderBrushProperty, Clear),
                    SetResource(ContentPresenter.ForegroundProperty, "BrMetin3"),
                    Set(ContentPresenter.CornerRadiusProperty, new CornerRadius(6)),
                }
            });
            // On hover the presenter fills with BrHataSis behind BrHata text. No border brush is
            // set here, so the border stays the Clear brush from the base 'minik' presenter style.
            styles.Add(new Style(x => x.OfType<Button>().Class("minik").Class(":pointerover").Template().OfType<ContentPresenter>())
            {
                Setters =
                {
                    SetResource(ContentPresenter.BackgroundProperty, "BrHataSis"),
                    SetResource(ContentPresenter.ForegroundProperty, "BrHata"),
                }
            });

            // Toolbar button
            styles.Add(new Style(x => x.OfType<Button>().Class("bar"))
            {
                Setters =
                {
                    SetResource(TemplatedControl.ForegroundProperty, "BrBarVurgu"),
                    Set(TemplatedControl.PaddingProperty, new Thickness(12, 6, 12, 6)),
                    Set(TemplatedControl.FontSizeProperty, 12d),
                    Set(TemplatedControl.CornerRadiusProperty, new CornerRadius(8)),
                    Set(InputElement.CursorProperty, Hand()),
                }
            });
            // The 'bar' buttons rest transparent with BrBarVurgu text, so the surface behind them
            // shows through until the pointer arrives.
            styles.Add(new Style(x => x.OfType<Button>().Class("bar").Template().OfType<ContentPresenter>())
            {
                Setters =
                {
                    Set(ContentPresenter.BackgroundProperty, Clear),
                    Set(ContentPresenter.BorderBrushProperty, Clear),
                    SetResource(ContentPresenter.ForegroundProperty, "BrBarVurgu"),
                    Set(ContentPresenter.CornerRadiusProperty, new CornerRadius(8)),
                }
            });
            // Hover and pressed both switch to BrBarHover with the fixed White text. White does
            // not follow the variant, so BrBarHover needs to contrast with white in both
            // dictionaries.
            styles.Add(new Style(x => x.OfType<Button>().Class("bar").Class(":pointerover").Template().OfType<ContentPresenter>())
            {
                Setters =
                {
                    SetResource(ContentPresenter.BackgroundProperty, "BrBarHover"),
                    Set(ContentPresenter.ForegroundProperty, White),
                }
            });
            // Pressed repeats the hover setters exactly, so a press gives no visible change beyond
            // hover.
            styles.Add(new Style(x => x.OfType<Button>().Class("bar").Class(":pressed").Template().OfType<ContentPresenter>())
            {
                Setters =
                {
                    SetResource(ContentPresenter.BackgroundProperty, "BrBarHover"),
                    Set(ContentPresenter.ForegroundProperty, White),
                }
            });

            // Red toolbar button
            styles.Add(new Style(x => x.OfType<Button>().Class("barkirmizi"))
            {
                Setters =
                {
                    Set(TemplatedControl.ForegroundProperty, Red),
                    Set(TemplatedControl.PaddingProperty, new Thickness(12, 6, 12, 6)),
                    Set(TemplatedControl.FontSizeProperty, 12d),
                    Set(TemplatedControl.CornerRadiusProperty, new CornerRadius(8)),
                    Set(InputElement.CursorProperty, Hand()),
                }
            });
            // 'barkirmizi' copies the 'bar' sizes, with padding 12,6,12,6 and corner radius 8. It
            // uses the fixed Red brush instead of a theme key, so its colour is the same in both
            // variants.
            styles.Add(new Style(x => x.OfType<Button>().Class("barkirmizi").Template().OfType<ContentPresenter>())
            {
                Setters =
                {
                    Set(ContentPresenter.BackgroundProperty, Clear),
                    Set(ContentPresenter.ForegroundProperty, Red),
                    Set(ContentPresenter.BorderBrushProperty, Clear),
                    Set(ContentPresenter.CornerRadiusProperty, new CornerRadius(8)),
                }
            });
            // Hover fills the presenter with DarkRed behind white text. No pressed or disabled
            // style is added for this class.
            styles.Add(new Style(x => x.OfType<Button>().Class("barkirmizi").Class(":pointerover").Template().OfType<ContentPresenter>())
            {
                Setters =
                {
                    Set(ContentPresenter.BackgroundProperty, DarkRed),
                    Set(ContentPresenter.ForegroundProperty, White),
                }
            });

            // Input text box
            styles.Add(new Style(x => x.OfType<TextBox>().Class("giris"))
            {
                Setters =
                {
                    Set(TemplatedControl.PaddingProperty, new Thickness(14, 12, 14, 12)),
                    Set(TemplatedControl.FontSizeProperty, 13d),
                    Set(TemplatedControl.CornerRadiusProperty, new CornerRadius(10)),
                    Set(Layoutable.MinHeightProperty, 42d),
                }
            });
            // Template().OfType<Border>() matches every Border in the TextBox template, not only
            // the outer frame. Each of them gets the BrYuzey fill, a 1-pixel BrCizgi border and
            // radius 10.
            styles.Add(new Style(x => x.OfType<TextBox>().Class("giris").Template().OfType<Border>())
            {
                Setters =
                {
                    SetResource(Border.BackgroundProperty, "BrYuzey"),
                    SetResource(Border.BorderBrushProperty, "BrCizgi"),
                    Set(Border.CornerRadiusProperty, new CornerRadius(10)),
                    Set(Border.BorderThicknessProperty, new Thickness(1)),
                }
            });
            // Only the border brush changes on hover and focus. The focus style is added after
            // this one, so a focused box under the pointer shows BrAna, not BrCizgi2.
            styles.Add(new Style(x => x.OfType<TextBox>().Class("giris").Class(":pointerover").Template().OfType<Border>())
            {
                Setters =
                {
                    SetResource(Border.BorderBrushProperty, "BrCizgi2"),
                }
            });
            // Focus is the last 'giris' border state, so it wins over hover whenever both apply.
            styles.Add(new Style(x => x.OfType<TextBox>().Class("giris").Class(":focus").Template().OfType<Border>())
            {
                Setters =
                {
                    SetResource(Border.BorderBrushProperty, "BrAna"),
                }
            });
            // Name() narrows the match to the template TextBlock called PART_Watermark, so
            // placeholder text takes BrMetin3 while typed text keeps the box's own foreground.
            styles.Add(new Style(x => x.OfType<TextBox>().Class("giris").Template().OfType<TextBlock>().Name("PART_Watermark"))
            {
                Setters =
                {
                    SetResource(TextBlock.ForegroundProperty, "BrMetin3"),
                }
            });

            // Pill toggle
            styles.Add(new Style(x => x.OfType<ToggleButton>().Class("pill"))
            {
                Setters =
                {
                    Set(Layoutable.MinHeightProperty, 36d),
                    Set(Layoutable.HeightProperty, 36d),
                    Set(TemplatedControl.PaddingProperty, new Thickness(16, 8, 16, 8)),
                    Set(Layoutable.MarginProperty, new Thickness(0, 0, 6, 6)),
                    Set(TemplatedControl.FontSizeProperty, 13d),
                    Set(TemplatedControl.FontWeightProperty, FontWeight.SemiBold),
                    Set(TemplatedControl.CornerRadiusProperty, new CornerRadius(10)),
                    Set(InputElement.CursorProperty, Hand()),
                    Set(TemplatedControl.BorderThicknessProperty, new Thickness(0)),
                    Set(ContentControl.VerticalContentAlignmentProperty, VerticalAlignment.Center),
                    Set(ContentControl.HorizontalContentAlignmentProperty, HorizontalAlignment.Center),
                    SetResource(TemplatedControl.ForegroundProperty, "BrMetin2"),
                }
            });
            // Pill sizing: Height and MinHeight are both 36, with 8 pixels of top and bottom
            // padding and a zero border, which leaves 36 − 16 = 20 pixels for content at font size
            // 13. The 6-pixel right and bottom margins space pills that sit side by side or wrap
            // to a new row. At rest the presenter fills with BrYuzey3 and has no border.
            styles.Add(new Style(x => x.OfType<ToggleButton>().Class("pill").Template().OfType<ContentPresenter>())
            {
                Setters =
                {
                    SetResource(ContentPresenter.BackgroundProperty, "BrYuzey3"),
                    Set(ContentPresenter.BorderBrushProperty, Clear),
                    Set(ContentPresenter.BorderThicknessProperty, new Thickness(0)),
                    Set(ContentPresenter.CornerRadiusProperty, new CornerRadius(10)),
                    SetResource(ContentPresenter.ForegroundProperty, "BrMetin2"),
                }
            });
            // Hover on an unchecked pill tints it with BrAnaSis and BrAnaKoyu text.
            styles.Add(new Style(x => x.OfType<ToggleButton>().Class("pill").Class(":pointerover").Template().OfType<ContentPresenter>())
            {
                Setters =
                {
                    SetResource(ContentPresenter.BackgroundProperty, "BrAnaSis"),
                    SetResource(ContentPresenter.ForegroundProperty, "BrAnaKoyu"),
                }
            });
            // Checked is added after hover, so a checked pill under the pointer keeps the BrAna
            // fill instead of falling back to the BrAnaSis hover tint.
            styles.Add(new Style(x => x.OfType<ToggleButton>().Class("pill").Class(":checked").Template().OfType<ContentPresenter>())
            {
                Setters =
                {
                    SetResource(ContentPresenter.BackgroundProperty, "BrAna"),
                    Set(ContentPresenter.ForegroundProperty, White),
                }
            });
            // This combined selector matches only when the pill is both checked and hovered. It is
            // placed after both single-state styles, so it wins over them and darkens a hovered
            // checked pill to BrAnaKoyu.
            styles.Add(new Style(x => x.OfType<ToggleButton>().Class("pill").Class(":checked").Class(":pointerover").Template().OfType<ContentPresenter>())
            {
                Setters =
                {
                    SetResource(ContentPresenter.BackgroundProperty, "BrAnaKoyu"),
                    Set(ContentPresenter.ForegroundProperty, White),
                }
            });
            // Added last among the pill states, so a pressed pill shows BrAnaKoyu with white text
            // whether it is checked or not.
            styles.Add(new Style(x => x.OfType<ToggleButton>().Class("pill").Class(":pressed").Template().OfType<ContentPresenter>())
            {
                Setters =
                {
                    SetResource(ContentPresenter.BackgroundProperty, "BrAnaKoyu"),
                    Set(ContentPresenter.ForegroundProperty, White),
                }
            });

            // Filter toggle
            styles.Add(new Style(x => x.OfType<ToggleButton>().Class("filtre"))
            {
                Setters =
                {
                    Set(Layoutable.MinHeightProperty, 34d),
                    Set(Layoutable.HeightProperty, 34d),
                    Set(TemplatedControl.PaddingProperty, new Thickness(12, 6, 12, 6)),
                    Set(TemplatedControl.FontSizeProperty, 12.5),
                    Set(TemplatedControl.FontWeightProperty, FontWeight.SemiBold),
                    Set(TemplatedControl.CornerRadiusProperty, new CornerRadius(8)),
                    Set(InputElement.CursorProperty, Hand()),
                    Set(ContentControl.HorizontalContentAlignmentProperty, HorizontalAlignment.Left),
                    Set(ContentControl.VerticalContentAlignmentProperty, VerticalAlignment.Center),
                }
            });
            // Filter sizing: Height 34 with 6 pixels of top and bottom padding leaves 22 pixels
            // for left-aligned text at 12.5. The resting presenter has a 1-pixel BrCizgi border on
            // a BrYuzey2 fill.
            styles.Add(new Style(x => x.OfType<ToggleButton>().Class("filtre").Template().OfType<ContentPresenter>())
            {
                Setters =
                {
                    SetResource(ContentPresenter.BackgroundProperty, "BrYuzey2"),
                    SetResource(ContentPresenter.BorderBrushProperty, "BrCizgi"),
                    Set(ContentPresenter.BorderThicknessProperty, new Thickness(1)),
                    Set(ContentPresenter.CornerRadiusProperty, new CornerRadius(8)),
                    SetResource(ContentPresenter.ForegroundProperty, "BrMetin"),
                }
            });
            // Hover and checked set identical brushes, so a checked filter looks the same as a
            // hovered one. The two states stack without conflict, and no combined
            // checked-and-hover style is needed.
            styles.Add(new Style(x => x.OfType<ToggleButton>().Class("filtre").Class(":pointerover").Template().OfType<ContentPresenter>())
            {
                Setters =
                {
                    SetResource(ContentPresenter.BackgroundProperty, "BrAnaSis"),
                    SetResource(ContentPresenter.BorderBrushProperty, "BrAna"),
                    SetResource(ContentPresenter.ForegroundProperty, "BrAna"),
                }
            });
            styles.Add(new Style(x => x.OfType<ToggleButton>().Class("filtre").Class(":checked").Template().OfType<ContentPresenter>())
            {
                Setters =
                {
                    SetResource(ContentPresenter.BackgroundProperty, "BrAnaSis"),
                    SetResource(ContentPresenter.BorderBrushProperty, "BrAna"),
                    SetResource(ContentPresenter.ForegroundProperty, "BrAna"),
                }
            });
            // A disabled filter is dimmed by setting Opacity 0.4 on the presenter itself. This
            // fades its background, border and content together while keeping whatever brushes the
            // other styles chose.
            styles.Add(new Style(x => x.OfType<ToggleButton>().Class("filtre").Class(":disabled").Template().OfType<ContentPresenter>())
            {
                Setters =
                {
                    Set(Visual.OpacityProperty, 0.4),
                }
            });

            // Tabs and lists
            styles.Add(new Style(x => x.OfType<TabControl>())
            {
                Setters =
                {
                    Set(TemplatedControl.PaddingProperty, new Thickness(0)),
                    Set(TemplatedControl.BackgroundProperty, Clear),
                }
            });
            // Lists drop their own background, border and padding, so items, which are styled
            // below, provide all the visible shape.
            styles.Add(new Style(x => x.OfType<ListBox>())
            {
                Setters =
                {
                    Set(TemplatedControl.BackgroundProperty, Clear),
                    Set(TemplatedControl.BorderThicknessProperty, new Thickness(0)),
                    Set(TemplatedControl.PaddingProperty, new Thickness(0)),
                }
            });
            // Every ListBoxItem in the app gets these values unless a later style overrides them.
            // The 4-pixel bottom margin spaces each item from the next.
            styles.Add(new Style(x => x.OfType<ListBoxItem>())
            {
                Setters =
                {
                    Set(TemplatedControl.PaddingProperty, new Thickness(14, 10, 14, 10)),
                    Set(TemplatedControl.CornerRadiusProperty, new CornerRadius(8)),
                    Set(Layoutable.MarginProperty, new Thickness(0, 0, 0, 4)),
                    SetResource(TemplatedControl.ForegroundProperty, "BrMetin"),
                }
            });
            // Item fills are set on the template presenter, with radius 8 to match the
            // CornerRadius set on the item.
            styles.Add(new Style(x => x.OfType<ListBoxItem>().Template().OfType<ContentPresenter>())
            {
                Setters =
                {
                    SetResource(ContentPresenter.BackgroundProperty, "BrYuzey"),
                    Set(ContentPresenter.CornerRadiusProperty, new CornerRadius(8)),
                }
            });
            // Selected is added after hover, so a selected item under the pointer keeps BrAnaSis
            // rather than turning BrYuzey3.
            styles.Add(new Style(x => x.OfType<ListBoxItem>().Class(":pointerover").Template().OfType<ContentPresenter>())
            {
                Setters =
                {
                    SetResource(ContentPresenter.BackgroundProperty, "BrYuzey3"),
                }
            });
            styles.Add(new Style(x => x.OfType<ListBoxItem>().Class(":selected").Template().OfType<ContentPresenter>())
            {
                Setters =
                {
                    SetResource(ContentPresenter.BackgroundProperty, "BrAnaSis"),
                }
            });

            // Drop-down
            styles.Add(new Style(x => x.OfType<ComboBox>())
            {
                Setters =
                {
                    Set(Layoutable.MinHeightProperty, 42d),
                    Set(TemplatedControl.PaddingProperty, new Thickness(12, 8, 12, 8)),
                    Set(TemplatedControl.CornerRadiusProperty, new CornerRadius(10)),
                    Set(TemplatedControl.FontSizeProperty, 13d),
                }
            });
            // This style targets only a Border named Background inside the ComboBox template. If
            // the template in use has no Border by that name, the style matches nothing and the
            // box keeps its base look.
            styles.Add(new Style(x => x.OfType<ComboBox>().Template().OfType<Border>().Name("Background"))
            {
                Setters =
                {
                    SetResource(Border.BackgroundProperty, "BrYuzey"),
                    SetResource(Border.BorderBrushProperty, "BrCizgi"),
                    Set(Border.BorderThicknessProperty, new Thickness(1)),
                    Set(Border.CornerRadiusProperty, new CornerRadius(10)),
                }
            });

            // Autocomplete input
            styles.Add(new Style(x => x.OfType<AutoCompleteBox>().Class("giris"))
            {
                Setters =
                {
                    Set(Layoutable.MinHeightProperty, 42d),
                    Set(TemplatedControl.FontSizeProperty, 13d),
                    SetResource(TemplatedControl.ForegroundProperty, "BrMetin"),
                    Set(TemplatedControl.TemplateProperty, new ControlTemplate
                    {
                        Content = (Func<IServiceProvider?, object?>)ThemeBuilders.AutoCompleteBoxTemplate
                    }),
                }
            });
            // These state styles reach a Border named Kutu inside the template that the base
            // 'giris' AutoCompleteBox style installs from ThemeBuilders.AutoCompleteBoxTemplate.
            // They match nothing if that template contains no Border named Kutu. OfType matches
            // the exact control type, so the TextBox 'giris' styles and these do not touch each
            // other.
            styles.Add(new Style(x => x.OfType<AutoCompleteBox>().Class("giris").Class(":pointerover").Template().OfType<Border>().Name("Kutu"))
            {
                Setters =
                {
                    SetResource(Border.BorderBrushProperty, "BrCizgi2"),
                }
            });
            // :focus-within stays active while focus is on the AutoCompleteBox or anything inside
            // it. So typing in an inner text box still gives the outer Kutu frame a BrAna border,
            // 1.5 pixels thick.
            styles.Add(new Style(x => x.OfType<AutoCompleteBox>().Class("giris").Class(":focus-within").Template().OfType<Border>().Name("Kutu"))
            {
                Setters =
                {
                    SetResource(Border.BorderBrushProperty, "BrAna"),
                    Set(Border.BorderThicknessProperty, new Thickness(1.5)),
                }
            });
            // Opacity 0.7 on the Kutu border fades the border and everything inside it, on top of
            // the BrYuzey3 fill.
            styles.Add(new Style(x => x.OfType<AutoCompleteBox>().Class("giris").Class(":disabled").Template().OfType<Border>().Name("Kutu"))
            {
                Setters =
                {
                    SetResource(Border.BackgroundProperty, "BrYuzey3"),
                    Set(Visual.OpacityProperty, 0.7),
                }
            });
            // Descendant() reaches list items inside the popup named PART_Popup. This style comes
            // after the general ListBoxItem style, so where both match these values win. Padding
            // 14,10,14,10 becomes 12,8,12,8 and the 4-pixel bottom margin becomes 0, so
            // suggestions sit tighter than ordinary list items.
            styles.Add(new Style(x => x.OfType<AutoCompleteBox>().Class("giris").Template().OfType<Popup>().Name("PART_Popup").Descendant().OfType<ListBoxItem>())
            {
                Setters =
                {
                    Set(TemplatedControl.PaddingProperty, new Thickness(12, 8, 12, 8)),
                    Set(Layoutable.MinHeightProperty, 34d),
                    Set(TemplatedControl.FontSizeProperty, 13d),
                    Set(TemplatedControl.CornerRadiusProperty, new CornerRadius(6)),
                    Set(Layoutable.MarginProperty, new Thickness(0)),
                }
            });

            // Inner text box of the autocomplete input
            styles.Add(new Style(x => x.OfType<TextBox>().Class("autoIc").Template().OfType<Border>().Name("PART_BorderElement"))
            {
                Setters =
                {
                    Set(Border.BackgroundProperty, Clear),
                    Set(Border.BorderBrushProperty, Clear),
                    Set(Border.BorderThicknessProperty, new Thickness(0)),
                    Set(Border.CornerRadiusProperty, new CornerRadius(0)),
                }
            });
            // Hover repeats the cleared background, border and zero thickness, so that state does
            // not bring back a frame on the 'autoIc' box.
            styles.Add(new Style(x => x.OfType<TextBox>().Class("autoIc").Class(":pointerover").Template().OfType<Border>().Name("PART_BorderElement"))
            {
                Setters =
                {
                    Set(Border.BackgroundProperty, Clear),
                    Set(Border.BorderBrushProperty, Clear),
                    Set(Border.BorderThicknessProperty, new Thickness(0)),
                }
            });
            // Focus keeps the 'autoIc' border clear as well. When such a box sits inside a 'giris'
            // AutoCompleteBox, the visible focus cue comes from the outer Kutu border through
            // :focus-within.
            styles.Add(new Style(x => x.OfType<TextBox>().Class("autoIc").Class(":focus").Template().OfType<Border>().Name("PART_BorderElement"))
            {
                Setters =
                {
                    Set(Border.BackgroundProperty, Clear),
                    Set(Border.BorderBrushProperty, Clear),
                    Set(Border.BorderThicknessProperty, new Thickness(0)),
                }
            });
            // Uses the same placeholder brush as the plain 'giris' TextBox, so both kinds of input
            // show the same hint colour.
            styles.Add(new Style(x => x.OfType<TextBox>().Class("autoIc").Template().OfType<TextBlock>().Name("PART_Watermark"))
            {
                Setters =
                {
                    SetResource(TextBlock.ForegroundProperty, "BrMetin3"),
                }
            });

            // Toolbar toggle
            styles.Add(new Style(x => x.OfType<ToggleButton>().Class("bar"))
            {
                Setters =
                {
                    Set(TemplatedControl.PaddingProperty, new Thickness(8, 4, 8, 4)),
                    Set(TemplatedControl.FontSizeProperty, 13d),
                    Set(Layoutable.MinWidthProperty, 36d),
                    Set(TemplatedControl.CornerRadiusProperty, new CornerRadius(8)),
                    Set(InputElement.CursorProperty, Hand()),
                }
            });
            // OfType matches the exact type, so the Button 'bar' styles above do not reach
            // ToggleButtons. This set repeats their colours: transparent at rest with BrBarVurgu
            // text, and BrBarHover with white text on hover and when checked.
            styles.Add(new Style(x => x.OfType<ToggleButton>().Class("bar").Template().OfType<ContentPresenter>())
            {
                Setters =
                {
                    Set(ContentPresenter.BackgroundProperty, Clear),
                    Set(ContentPresenter.BorderBrushProperty, Clear),
                    SetResource(ContentPresenter.ForegroundProperty, "BrBarVurgu"),
                    Set(ContentPresenter.CornerRadiusProperty, new CornerRadius(8)),
                }
            });
            styles.Add(new Style(x => x.OfType<ToggleButton>().Class("bar").Class(":pointerover").Template().OfType<ContentPresenter>())
            {
                Setters =
                {
                    SetResource(ContentPresenter.BackgroundProperty, "BrBarHover"),
                    Set(ContentPresenter.ForegroundProperty, White),
                }
            });
            // Checked and hover set identical brushes, so a checked toolbar toggle looks different
            // from an unchecked one only while the pointer is away from it.
            styles.Add(new Style(x => x.OfType<ToggleButton>().Class("bar").Class(":checked").Template().OfType<ContentPresenter>())
            {
                Setters =
                {
                    SetResource(ContentPresenter.BackgroundProperty, "BrBarHover"),
                    Set(ContentPresenter.ForegroundProperty, White),
                }
            });

            // Tooltip
            styles.Add(new Style(x => x.OfType<ToolTip>())
            {
                Setters =
                {
                    SetResource(TemplatedControl.BackgroundProperty, "BrMetin"),
                    SetResource(TemplatedControl.ForegroundProperty, "BrYuzey"),
                    Set(TemplatedControl.FontSizeProperty, 12d),
                }
            });
        }
    }
}
