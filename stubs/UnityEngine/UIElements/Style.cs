// Stand-in for Unity's UIElements styles: IStyle (inline style values kept as set), IResolvedStyle (read back from the stored values,
// with the defaults Unity uses; no style sheets are applied and no layout is computed), the style value structs and enums, custom styles.
using System;
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    public enum StyleKeyword
    {
        Undefined = 0,
        Null = 1,
        Auto = 2,
        None = 3,
        Initial = 4
    }

    public enum LengthUnit { Pixel = 0, Percent = 1 }
    public enum DisplayStyle { Flex = 0, None = 1 }
    public enum FlexDirection { Column = 0, ColumnReverse = 1, Row = 2, RowReverse = 3 }
    public enum Align { Auto = 0, FlexStart = 1, Center = 2, FlexEnd = 3, Stretch = 4 }
    public enum Justify { FlexStart = 0, Center = 1, FlexEnd = 2, SpaceBetween = 3, SpaceAround = 4, SpaceEvenly = 5 }
    public enum Wrap { NoWrap = 0, Wrap = 1, WrapReverse = 2 }
    public enum Position { Relative = 0, Absolute = 1 }
    public enum Overflow { Visible = 0, Hidden = 1 }
    public enum Visibility { Visible = 0, Hidden = 1 }
    public enum WhiteSpace { Normal = 0, NoWrap = 1, Pre = 2, PreWrap = 3 }
    public enum TextOverflow { Clip = 0, Ellipsis = 1 }
    public enum TextOverflowPosition { End = 0, Start = 1, Middle = 2 }
    public enum OverflowClipBox { PaddingBox = 0, ContentBox = 1 }
    public enum AngleUnit { Degree = 0, Gradian = 1, Radian = 2, Turn = 3 }

    public struct Length : IEquatable<Length>
    {
        public Length(float value) : this(value, LengthUnit.Pixel) { }

        public Length(float value, LengthUnit unit)
        {
            this.value = value;
            this.unit = unit;
            m_Keyword = StyleKeyword.Undefined;
        }

        StyleKeyword m_Keyword;

        public float value { get; set; }
        public LengthUnit unit { get; set; }

        public static Length Percent(float value) => new Length(value, LengthUnit.Percent);
        public static Length Pixels(float value) => new Length(value, LengthUnit.Pixel);
        public static Length Auto() => new Length { m_Keyword = StyleKeyword.Auto };
        public static Length None() => new Length { m_Keyword = StyleKeyword.None };

        public bool IsAuto() => m_Keyword == StyleKeyword.Auto;
        public bool IsNone() => m_Keyword == StyleKeyword.None;

        public static implicit operator Length(float value) => new Length(value);

        public bool Equals(Length other) => value.Equals(other.value) && unit == other.unit && m_Keyword == other.m_Keyword;
        public override bool Equals(object obj) => obj is Length other && Equals(other);
        public override int GetHashCode() => HashCode.Combine(value, unit, m_Keyword);
        public static bool operator ==(Length a, Length b) => a.Equals(b);
        public static bool operator !=(Length a, Length b) => !a.Equals(b);
        public override string ToString() => IsAuto() ? "auto" : IsNone() ? "none" : unit == LengthUnit.Percent ? value + "%" : value + "px";
    }

    public struct Angle : IEquatable<Angle>
    {
        public Angle(float value) : this(value, AngleUnit.Degree) { }

        public Angle(float value, AngleUnit unit)
        {
            this.value = value;
            this.unit = unit;
        }

        public float value { get; set; }
        public AngleUnit unit { get; set; }

        public static Angle Degrees(float value) => new Angle(value, AngleUnit.Degree);
        public static Angle Radians(float value) => new Angle(value, AngleUnit.Radian);
        public static Angle Turns(float value) => new Angle(value, AngleUnit.Turn);

        public float ToDegrees() => unit switch
        {
            AngleUnit.Gradian => value * 360f / 400f,
            AngleUnit.Radian => value * 180f / (float)Math.PI,
            AngleUnit.Turn => value * 360f,
            _ => value
        };

        public float ToRadians() => ToDegrees() * (float)Math.PI / 180f;

        public static implicit operator Angle(float value) => new Angle(value);

        public bool Equals(Angle other) => value.Equals(other.value) && unit == other.unit;
        public override bool Equals(object obj) => obj is Angle other && Equals(other);
        public override int GetHashCode() => HashCode.Combine(value, unit);
        public static bool operator ==(Angle a, Angle b) => a.Equals(b);
        public static bool operator !=(Angle a, Angle b) => !a.Equals(b);
    }

    /// <summary>A background image (a texture); art is blank in the stand-in.</summary>
    public struct Background : IEquatable<Background>
    {
        public Texture2D texture { get; set; }

        public static Background FromTexture2D(Texture2D t) => new Background { texture = t };

        public static implicit operator Background(Texture2D v) => FromTexture2D(v);

        public bool Equals(Background other) => texture == other.texture;
        public override bool Equals(object obj) => obj is Background other && Equals(other);
        public override int GetHashCode() => texture?.GetHashCode() ?? 0;
        public static bool operator ==(Background a, Background b) => a.Equals(b);
        public static bool operator !=(Background a, Background b) => !a.Equals(b);
    }

    /// <summary>A mouse cursor; the stand-in has no cursor to show.</summary>
    public struct Cursor : IEquatable<Cursor>
    {
        public Texture2D texture { get; set; }
        public Vector2 hotspot { get; set; }

        public bool Equals(Cursor other) => texture == other.texture && hotspot == other.hotspot;
        public override bool Equals(object obj) => obj is Cursor other && Equals(other);
        public override int GetHashCode() => HashCode.Combine(texture, hotspot);
        public static bool operator ==(Cursor a, Cursor b) => a.Equals(b);
        public static bool operator !=(Cursor a, Cursor b) => !a.Equals(b);
    }

    public struct Translate : IEquatable<Translate>
    {
        public Translate(Length x, Length y) : this(x, y, 0) { }

        public Translate(Length x, Length y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public Length x { get; set; }
        public Length y { get; set; }
        public float z { get; set; }

        public static Translate None() => default;

        public bool Equals(Translate other) => x == other.x && y == other.y && z.Equals(other.z);
        public override bool Equals(object obj) => obj is Translate other && Equals(other);
        public override int GetHashCode() => HashCode.Combine(x, y, z);
        public static bool operator ==(Translate a, Translate b) => a.Equals(b);
        public static bool operator !=(Translate a, Translate b) => !a.Equals(b);
    }

    public struct Scale : IEquatable<Scale>
    {
        public Scale(Vector2 scale) => value = new Vector3(scale.x, scale.y, 1);
        public Scale(Vector3 scale) => value = scale;

        public Vector3 value { get; set; }

        public static Scale None() => new Scale(Vector3.one);

        public bool Equals(Scale other) => value == other.value;
        public override bool Equals(object obj) => obj is Scale other && Equals(other);
        public override int GetHashCode() => value.GetHashCode();
        public static bool operator ==(Scale a, Scale b) => a.Equals(b);
        public static bool operator !=(Scale a, Scale b) => !a.Equals(b);
    }

    public struct Rotate : IEquatable<Rotate>
    {
        public Rotate(Angle angle)
        {
            this.angle = angle;
            axis = new Vector3(0, 0, 1);
        }

        public Angle angle { get; set; }
        public Vector3 axis { get; set; }

        public static Rotate None() => new Rotate(0);

        public bool Equals(Rotate other) => angle == other.angle && axis == other.axis;
        public override bool Equals(object obj) => obj is Rotate other && Equals(other);
        public override int GetHashCode() => HashCode.Combine(angle, axis);
        public static bool operator ==(Rotate a, Rotate b) => a.Equals(b);
        public static bool operator !=(Rotate a, Rotate b) => !a.Equals(b);
    }

    public struct TransformOrigin : IEquatable<TransformOrigin>
    {
        public TransformOrigin(Length x, Length y) : this(x, y, 0) { }

        public TransformOrigin(Length x, Length y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public Length x { get; set; }
        public Length y { get; set; }
        public float z { get; set; }

        public static TransformOrigin Initial() => new TransformOrigin(Length.Percent(50), Length.Percent(50));

        public bool Equals(TransformOrigin other) => x == other.x && y == other.y && z.Equals(other.z);
        public override bool Equals(object obj) => obj is TransformOrigin other && Equals(other);
        public override int GetHashCode() => HashCode.Combine(x, y, z);
        public static bool operator ==(TransformOrigin a, TransformOrigin b) => a.Equals(b);
        public static bool operator !=(TransformOrigin a, TransformOrigin b) => !a.Equals(b);
    }

    internal interface IStyleValue<T>
    {
        T value { get; set; }
        StyleKeyword keyword { get; set; }
    }

    public struct StyleLength : IStyleValue<Length>, IEquatable<StyleLength>
    {
        public StyleLength(float v) : this(new Length(v), StyleKeyword.Undefined) { }
        public StyleLength(Length v) : this(v, StyleKeyword.Undefined) { }
        public StyleLength(StyleKeyword keyword) : this(default, keyword) { }

        internal StyleLength(Length v, StyleKeyword keyword)
        {
            m_Value = v;
            m_Keyword = keyword;
        }

        Length m_Value;
        StyleKeyword m_Keyword;

        public Length value
        {
            get => m_Keyword == StyleKeyword.Auto ? Length.Auto() : m_Keyword == StyleKeyword.None ? Length.None() : m_Value;
            set
            {
                m_Value = value;
                m_Keyword = StyleKeyword.Undefined;
            }
        }

        public StyleKeyword keyword
        {
            get => m_Keyword;
            set => m_Keyword = value;
        }

        public static implicit operator StyleLength(StyleKeyword keyword) => new StyleLength(keyword);
        public static implicit operator StyleLength(float v) => new StyleLength(v);
        public static implicit operator StyleLength(Length v) => new StyleLength(v);

        public bool Equals(StyleLength other) => m_Keyword == other.m_Keyword && m_Value == other.m_Value;
        public override bool Equals(object obj) => obj is StyleLength other && Equals(other);
        public override int GetHashCode() => HashCode.Combine(m_Value, m_Keyword);
        public static bool operator ==(StyleLength a, StyleLength b) => a.Equals(b);
        public static bool operator !=(StyleLength a, StyleLength b) => !a.Equals(b);
        public override string ToString() => m_Keyword != StyleKeyword.Undefined ? m_Keyword.ToString() : m_Value.ToString();
    }

    public struct StyleFloat : IStyleValue<float>, IEquatable<StyleFloat>
    {
        public StyleFloat(float v) : this(v, StyleKeyword.Undefined) { }
        public StyleFloat(StyleKeyword keyword) : this(0f, keyword) { }

        internal StyleFloat(float v, StyleKeyword keyword)
        {
            m_Value = v;
            m_Keyword = keyword;
        }

        float m_Value;
        StyleKeyword m_Keyword;

        public float value
        {
            get => m_Keyword == StyleKeyword.Undefined ? m_Value : 0f;
            set
            {
                m_Value = value;
                m_Keyword = StyleKeyword.Undefined;
            }
        }

        public StyleKeyword keyword
        {
            get => m_Keyword;
            set => m_Keyword = value;
        }

        public static implicit operator StyleFloat(StyleKeyword keyword) => new StyleFloat(keyword);
        public static implicit operator StyleFloat(float v) => new StyleFloat(v);

        public bool Equals(StyleFloat other) => m_Keyword == other.m_Keyword && m_Value.Equals(other.m_Value);
        public override bool Equals(object obj) => obj is StyleFloat other && Equals(other);
        public override int GetHashCode() => HashCode.Combine(m_Value, m_Keyword);
        public static bool operator ==(StyleFloat a, StyleFloat b) => a.Equals(b);
        public static bool operator !=(StyleFloat a, StyleFloat b) => !a.Equals(b);
        public override string ToString() => m_Keyword != StyleKeyword.Undefined ? m_Keyword.ToString() : m_Value.ToString();
    }

    public struct StyleInt : IStyleValue<int>, IEquatable<StyleInt>
    {
        public StyleInt(int v) : this(v, StyleKeyword.Undefined) { }
        public StyleInt(StyleKeyword keyword) : this(0, keyword) { }

        internal StyleInt(int v, StyleKeyword keyword)
        {
            m_Value = v;
            m_Keyword = keyword;
        }

        int m_Value;
        StyleKeyword m_Keyword;

        public int value
        {
            get => m_Keyword == StyleKeyword.Undefined ? m_Value : 0;
            set
            {
                m_Value = value;
                m_Keyword = StyleKeyword.Undefined;
            }
        }

        public StyleKeyword keyword
        {
            get => m_Keyword;
            set => m_Keyword = value;
        }

        public static implicit operator StyleInt(StyleKeyword keyword) => new StyleInt(keyword);
        public static implicit operator StyleInt(int v) => new StyleInt(v);

        public bool Equals(StyleInt other) => m_Keyword == other.m_Keyword && m_Value == other.m_Value;
        public override bool Equals(object obj) => obj is StyleInt other && Equals(other);
        public override int GetHashCode() => HashCode.Combine(m_Value, m_Keyword);
        public static bool operator ==(StyleInt a, StyleInt b) => a.Equals(b);
        public static bool operator !=(StyleInt a, StyleInt b) => !a.Equals(b);
    }

    public struct StyleColor : IStyleValue<Color>, IEquatable<StyleColor>
    {
        public StyleColor(Color v) : this(v, StyleKeyword.Undefined) { }
        public StyleColor(StyleKeyword keyword) : this(default, keyword) { }

        internal StyleColor(Color v, StyleKeyword keyword)
        {
            m_Value = v;
            m_Keyword = keyword;
        }

        Color m_Value;
        StyleKeyword m_Keyword;

        public Color value
        {
            get => m_Keyword == StyleKeyword.Undefined ? m_Value : Color.clear;
            set
            {
                m_Value = value;
                m_Keyword = StyleKeyword.Undefined;
            }
        }

        public StyleKeyword keyword
        {
            get => m_Keyword;
            set => m_Keyword = value;
        }

        public static implicit operator StyleColor(StyleKeyword keyword) => new StyleColor(keyword);
        public static implicit operator StyleColor(Color v) => new StyleColor(v);

        public bool Equals(StyleColor other) => m_Keyword == other.m_Keyword && m_Value == other.m_Value;
        public override bool Equals(object obj) => obj is StyleColor other && Equals(other);
        public override int GetHashCode() => HashCode.Combine(m_Value, m_Keyword);
        public static bool operator ==(StyleColor a, StyleColor b) => a.Equals(b);
        public static bool operator !=(StyleColor a, StyleColor b) => !a.Equals(b);
        public static bool operator ==(StyleColor lhs, Color rhs) => lhs == new StyleColor(rhs);
        public static bool operator !=(StyleColor lhs, Color rhs) => !(lhs == rhs);
    }

    public struct StyleEnum<T> : IStyleValue<T>, IEquatable<StyleEnum<T>> where T : struct, IConvertible
    {
        public StyleEnum(T v) : this(v, StyleKeyword.Undefined) { }
        public StyleEnum(StyleKeyword keyword) : this(default, keyword) { }

        internal StyleEnum(T v, StyleKeyword keyword)
        {
            m_Value = v;
            m_Keyword = keyword;
        }

        T m_Value;
        StyleKeyword m_Keyword;

        public T value
        {
            get => m_Keyword == StyleKeyword.Undefined ? m_Value : default;
            set
            {
                m_Value = value;
                m_Keyword = StyleKeyword.Undefined;
            }
        }

        public StyleKeyword keyword
        {
            get => m_Keyword;
            set => m_Keyword = value;
        }

        public static implicit operator StyleEnum<T>(StyleKeyword keyword) => new StyleEnum<T>(keyword);
        public static implicit operator StyleEnum<T>(T v) => new StyleEnum<T>(v);

        public bool Equals(StyleEnum<T> other) => m_Keyword == other.m_Keyword && EqualityComparer<T>.Default.Equals(m_Value, other.m_Value);
        public override bool Equals(object obj) => obj is StyleEnum<T> other && Equals(other);
        public override int GetHashCode() => HashCode.Combine(m_Value, m_Keyword);
        public static bool operator ==(StyleEnum<T> a, StyleEnum<T> b) => a.Equals(b);
        public static bool operator !=(StyleEnum<T> a, StyleEnum<T> b) => !a.Equals(b);
        public override string ToString() => m_Keyword != StyleKeyword.Undefined ? m_Keyword.ToString() : m_Value.ToString();
    }

    public struct StyleBackground : IStyleValue<Background>, IEquatable<StyleBackground>
    {
        public StyleBackground(Background v) : this(v, StyleKeyword.Undefined) { }
        public StyleBackground(Texture2D v) : this(Background.FromTexture2D(v), StyleKeyword.Undefined) { }
        public StyleBackground(StyleKeyword keyword) : this(default, keyword) { }

        internal StyleBackground(Background v, StyleKeyword keyword)
        {
            m_Value = v;
            m_Keyword = keyword;
        }

        Background m_Value;
        StyleKeyword m_Keyword;

        public Background value
        {
            get => m_Keyword == StyleKeyword.Undefined ? m_Value : default;
            set
            {
                m_Value = value;
                m_Keyword = StyleKeyword.Undefined;
            }
        }

        public StyleKeyword keyword
        {
            get => m_Keyword;
            set => m_Keyword = value;
        }

        public static implicit operator StyleBackground(StyleKeyword keyword) => new StyleBackground(keyword);
        public static implicit operator StyleBackground(Background v) => new StyleBackground(v);
        public static implicit operator StyleBackground(Texture2D v) => new StyleBackground(v);

        public bool Equals(StyleBackground other) => m_Keyword == other.m_Keyword && m_Value == other.m_Value;
        public override bool Equals(object obj) => obj is StyleBackground other && Equals(other);
        public override int GetHashCode() => HashCode.Combine(m_Value, m_Keyword);
        public static bool operator ==(StyleBackground a, StyleBackground b) => a.Equals(b);
        public static bool operator !=(StyleBackground a, StyleBackground b) => !a.Equals(b);
    }

    public struct StyleCursor : IStyleValue<Cursor>, IEquatable<StyleCursor>
    {
        public StyleCursor(Cursor v) : this(v, StyleKeyword.Undefined) { }
        public StyleCursor(StyleKeyword keyword) : this(default, keyword) { }

        internal StyleCursor(Cursor v, StyleKeyword keyword)
        {
            m_Value = v;
            m_Keyword = keyword;
        }

        Cursor m_Value;
        StyleKeyword m_Keyword;

        public Cursor value
        {
            get => m_Keyword == StyleKeyword.Undefined ? m_Value : default;
            set
            {
                m_Value = value;
                m_Keyword = StyleKeyword.Undefined;
            }
        }

        public StyleKeyword keyword
        {
            get => m_Keyword;
            set => m_Keyword = value;
        }

        public static implicit operator StyleCursor(StyleKeyword keyword) => new StyleCursor(keyword);
        public static implicit operator StyleCursor(Cursor v) => new StyleCursor(v);

        public bool Equals(StyleCursor other) => m_Keyword == other.m_Keyword && m_Value == other.m_Value;
        public override bool Equals(object obj) => obj is StyleCursor other && Equals(other);
        public override int GetHashCode() => HashCode.Combine(m_Value, m_Keyword);
        public static bool operator ==(StyleCursor a, StyleCursor b) => a.Equals(b);
        public static bool operator !=(StyleCursor a, StyleCursor b) => !a.Equals(b);
    }

    /// <summary>A generic stored style value (translate, scale, rotate, transform origin).</summary>
    public struct StyleValue<T> : IStyleValue<T>, IEquatable<StyleValue<T>>
    {
        public StyleValue(T v) : this(v, StyleKeyword.Undefined) { }
        public StyleValue(StyleKeyword keyword) : this(default, keyword) { }

        internal StyleValue(T v, StyleKeyword keyword)
        {
            m_Value = v;
            m_Keyword = keyword;
        }

        T m_Value;
        StyleKeyword m_Keyword;

        public T value
        {
            get => m_Keyword == StyleKeyword.Undefined ? m_Value : default;
            set
            {
                m_Value = value;
                m_Keyword = StyleKeyword.Undefined;
            }
        }

        public StyleKeyword keyword
        {
            get => m_Keyword;
            set => m_Keyword = value;
        }

        public static implicit operator StyleValue<T>(StyleKeyword keyword) => new StyleValue<T>(keyword);
        public static implicit operator StyleValue<T>(T v) => new StyleValue<T>(v);

        public bool Equals(StyleValue<T> other) => m_Keyword == other.m_Keyword && EqualityComparer<T>.Default.Equals(m_Value, other.m_Value);
        public override bool Equals(object obj) => obj is StyleValue<T> other && Equals(other);
        public override int GetHashCode() => HashCode.Combine(m_Value, m_Keyword);
    }

    public interface IStyle
    {
        StyleEnum<Align> alignContent { get; set; }
        StyleEnum<Align> alignItems { get; set; }
        StyleEnum<Align> alignSelf { get; set; }
        StyleColor backgroundColor { get; set; }
        StyleBackground backgroundImage { get; set; }
        StyleColor borderBottomColor { get; set; }
        StyleLength borderBottomLeftRadius { get; set; }
        StyleLength borderBottomRightRadius { get; set; }
        StyleFloat borderBottomWidth { get; set; }
        StyleColor borderLeftColor { get; set; }
        StyleFloat borderLeftWidth { get; set; }
        StyleColor borderRightColor { get; set; }
        StyleFloat borderRightWidth { get; set; }
        StyleColor borderTopColor { get; set; }
        StyleLength borderTopLeftRadius { get; set; }
        StyleLength borderTopRightRadius { get; set; }
        StyleFloat borderTopWidth { get; set; }
        StyleLength bottom { get; set; }
        StyleColor color { get; set; }
        StyleCursor cursor { get; set; }
        StyleEnum<DisplayStyle> display { get; set; }
        StyleLength flexBasis { get; set; }
        StyleEnum<FlexDirection> flexDirection { get; set; }
        StyleFloat flexGrow { get; set; }
        StyleFloat flexShrink { get; set; }
        StyleEnum<Wrap> flexWrap { get; set; }
        StyleLength fontSize { get; set; }
        StyleLength height { get; set; }
        StyleEnum<Justify> justifyContent { get; set; }
        StyleLength left { get; set; }
        StyleLength letterSpacing { get; set; }
        StyleLength marginBottom { get; set; }
        StyleLength marginLeft { get; set; }
        StyleLength marginRight { get; set; }
        StyleLength marginTop { get; set; }
        StyleLength maxHeight { get; set; }
        StyleLength maxWidth { get; set; }
        StyleLength minHeight { get; set; }
        StyleLength minWidth { get; set; }
        StyleFloat opacity { get; set; }
        StyleEnum<Overflow> overflow { get; set; }
        StyleLength paddingBottom { get; set; }
        StyleLength paddingLeft { get; set; }
        StyleLength paddingRight { get; set; }
        StyleLength paddingTop { get; set; }
        StyleEnum<Position> position { get; set; }
        StyleLength right { get; set; }
        StyleValue<Rotate> rotate { get; set; }
        StyleValue<Scale> scale { get; set; }
        StyleEnum<TextOverflow> textOverflow { get; set; }
        StyleLength top { get; set; }
        StyleValue<TransformOrigin> transformOrigin { get; set; }
        StyleValue<Translate> translate { get; set; }
        StyleColor unityBackgroundImageTintColor { get; set; }
        StyleEnum<FontStyle> unityFontStyleAndWeight { get; set; }
        StyleEnum<OverflowClipBox> unityOverflowClipBox { get; set; }
        StyleInt unitySliceBottom { get; set; }
        StyleInt unitySliceLeft { get; set; }
        StyleInt unitySliceRight { get; set; }
        StyleInt unitySliceTop { get; set; }
        StyleEnum<TextAnchor> unityTextAlign { get; set; }
        StyleEnum<TextOverflowPosition> unityTextOverflowPosition { get; set; }
        StyleEnum<Visibility> visibility { get; set; }
        StyleEnum<WhiteSpace> whiteSpace { get; set; }
        StyleLength width { get; set; }
        StyleLength wordSpacing { get; set; }
    }

    /// <summary>The inline style of an element: every value is stored as set.</summary>
    internal sealed class InlineStyle : IStyle
    {
        readonly VisualElement m_Element;

        public InlineStyle(VisualElement element) => m_Element = element;

        public StyleEnum<Align> alignContent { get; set; }
        public StyleEnum<Align> alignItems { get; set; }
        public StyleEnum<Align> alignSelf { get; set; }
        public StyleColor backgroundColor { get; set; }
        public StyleBackground backgroundImage { get; set; }
        public StyleColor borderBottomColor { get; set; }
        public StyleLength borderBottomLeftRadius { get; set; }
        public StyleLength borderBottomRightRadius { get; set; }
        public StyleFloat borderBottomWidth { get; set; }
        public StyleColor borderLeftColor { get; set; }
        public StyleFloat borderLeftWidth { get; set; }
        public StyleColor borderRightColor { get; set; }
        public StyleFloat borderRightWidth { get; set; }
        public StyleColor borderTopColor { get; set; }
        public StyleLength borderTopLeftRadius { get; set; }
        public StyleLength borderTopRightRadius { get; set; }
        public StyleFloat borderTopWidth { get; set; }
        public StyleLength bottom { get; set; }
        public StyleColor color { get; set; }
        public StyleCursor cursor { get; set; }
        public StyleEnum<DisplayStyle> display { get; set; }
        public StyleLength flexBasis { get; set; }
        public StyleEnum<FlexDirection> flexDirection { get; set; }
        public StyleFloat flexGrow { get; set; }
        public StyleFloat flexShrink { get; set; }
        public StyleEnum<Wrap> flexWrap { get; set; }
        public StyleLength fontSize { get; set; }
        public StyleLength height { get; set; }
        public StyleEnum<Justify> justifyContent { get; set; }
        public StyleLength left { get; set; }
        public StyleLength letterSpacing { get; set; }
        public StyleLength marginBottom { get; set; }
        public StyleLength marginLeft { get; set; }
        public StyleLength marginRight { get; set; }
        public StyleLength marginTop { get; set; }
        public StyleLength maxHeight { get; set; }
        public StyleLength maxWidth { get; set; }
        public StyleLength minHeight { get; set; }
        public StyleLength minWidth { get; set; }
        public StyleFloat opacity { get; set; }
        public StyleEnum<Overflow> overflow { get; set; }
        public StyleLength paddingBottom { get; set; }
        public StyleLength paddingLeft { get; set; }
        public StyleLength paddingRight { get; set; }
        public StyleLength paddingTop { get; set; }
        public StyleEnum<Position> position { get; set; }
        public StyleLength right { get; set; }
        public StyleValue<Rotate> rotate { get; set; }
        public StyleValue<Scale> scale { get; set; }
        public StyleEnum<TextOverflow> textOverflow { get; set; }
        public StyleLength top { get; set; }
        public StyleValue<TransformOrigin> transformOrigin { get; set; }
        public StyleValue<Translate> translate { get; set; }
        public StyleColor unityBackgroundImageTintColor { get; set; }
        public StyleEnum<FontStyle> unityFontStyleAndWeight { get; set; }
        public StyleEnum<OverflowClipBox> unityOverflowClipBox { get; set; }
        public StyleInt unitySliceBottom { get; set; }
        public StyleInt unitySliceLeft { get; set; }
        public StyleInt unitySliceRight { get; set; }
        public StyleInt unitySliceTop { get; set; }
        public StyleEnum<TextAnchor> unityTextAlign { get; set; }
        public StyleEnum<TextOverflowPosition> unityTextOverflowPosition { get; set; }
        public StyleEnum<Visibility> visibility { get; set; }
        public StyleEnum<WhiteSpace> whiteSpace { get; set; }
        public StyleLength width { get; set; }
        public StyleLength wordSpacing { get; set; }
    }

    public interface IResolvedStyle
    {
        Align alignItems { get; }
        Align alignSelf { get; }
        Color backgroundColor { get; }
        Background backgroundImage { get; }
        Color borderBottomColor { get; }
        float borderBottomWidth { get; }
        Color borderLeftColor { get; }
        float borderLeftWidth { get; }
        Color borderRightColor { get; }
        float borderRightWidth { get; }
        Color borderTopColor { get; }
        float borderTopWidth { get; }
        float bottom { get; }
        Color color { get; }
        DisplayStyle display { get; }
        FlexDirection flexDirection { get; }
        float flexGrow { get; }
        float flexShrink { get; }
        Wrap flexWrap { get; }
        float fontSize { get; }
        float height { get; }
        Justify justifyContent { get; }
        float left { get; }
        float marginBottom { get; }
        float marginLeft { get; }
        float marginRight { get; }
        float marginTop { get; }
        StyleFloat maxHeight { get; }
        StyleFloat maxWidth { get; }
        StyleFloat minHeight { get; }
        StyleFloat minWidth { get; }
        float opacity { get; }
        float paddingBottom { get; }
        float paddingLeft { get; }
        float paddingRight { get; }
        float paddingTop { get; }
        Position position { get; }
        float right { get; }
        TextOverflow textOverflow { get; }
        float top { get; }
        Color unityBackgroundImageTintColor { get; }
        FontStyle unityFontStyleAndWeight { get; }
        TextAnchor unityTextAlign { get; }
        Visibility visibility { get; }
        WhiteSpace whiteSpace { get; }
        float width { get; }
        Overflow overflow { get; }
    }

    public partial class VisualElement
    {
        // Resolved style: the inline value where one was set, else Unity's initial value; sizes fall back to the layout as set.
        static float Px(StyleLength s, float fallback, float percentOf = float.NaN)
        {
            // Any keyword (Auto, Null, Initial, None) returns the fallback here. A length that was
            // never set has keyword Undefined and 0 px, so it reads as 0 and never reaches the
            // fallback. An unset width therefore resolves to 0 even when the layout is 200 wide,
            // while Unity reads resolved width, height, left and top from the computed layout.
            if (s.keyword != StyleKeyword.Undefined)
                return fallback;
            var v = s.value;
            if (v.unit == LengthUnit.Percent)
                return float.IsNaN(percentOf) ? fallback : percentOf * v.value / 100f;
            return v.value;
        }

        /// <summary>
        /// Fl and Col read an unset value (keyword Undefined) as 0 or clear, not as the fallback.
        /// So an unset opacity or flexShrink resolves to 0 here, unlike Unity's initial value of 1,
        /// and an unset unityBackgroundImageTintColor resolves to clear rather than Unity's white.
        /// </summary>
        static float Fl(StyleFloat s, float fallback) => s.keyword == StyleKeyword.Undefined ? s.value : fallback;
        static Color Col(StyleColor s, Color fallback) => s.keyword == StyleKeyword.Undefined ? s.value : fallback;
        /// <summary>
        /// An unset enum reads as its 0 member rather than the fallback. For example, unset
        /// alignItems resolves to Align.Auto, where Unity's initial value is Stretch.
        /// </summary>
        static T En<T>(StyleEnum<T> s, T fallback) where T : struct, IConvertible => s.keyword == StyleKeyword.Undefined ? s.value : fallback;

        float ParentWidth => hierarchy.parent?.m_Layout.width ?? float.NaN;
        float ParentHeight => hierarchy.parent?.m_Layout.height ?? float.NaN;

        InlineStyle S => m_Style ??= new InlineStyle(this);

        Align IResolvedStyle.alignItems => En(S.alignItems, Align.Stretch);
        Align IResolvedStyle.alignSelf => En(S.alignSelf, Align.Auto);
        Color IResolvedStyle.backgroundColor => Col(S.backgroundColor, Color.clear);
        Background IResolvedStyle.backgroundImage => S.backgroundImage.value;
        Color IResolvedStyle.borderBottomColor => Col(S.borderBottomColor, Color.clear);
        float IResolvedStyle.borderBottomWidth => Fl(S.borderBottomWidth, 0f);
        Color IResolvedStyle.borderLeftColor => Col(S.borderLeftColor, Color.clear);
        float IResolvedStyle.borderLeftWidth => Fl(S.borderLeftWidth, 0f);
        Color IResolvedStyle.borderRightColor => Col(S.borderRightColor, Color.clear);
        float IResolvedStyle.borderRightWidth => Fl(S.borderRightWidth, 0f);
        Color IResolvedStyle.borderTopColor => Col(S.borderTopColor, Color.clear);
        float IResolvedStyle.borderTopWidth => Fl(S.borderTopWidth, 0f);
        /// <summary>
        /// The NaN fallback is only reached through an explicit keyword. An unset bottom (or right)
        /// reads as 0 px here.
        /// </summary>
        float IResolvedStyle.bottom => Px(S.bottom, float.NaN, ParentHeight);
        Color IResolvedStyle.color
        {
            // Walks from this element up through its parents and takes the first inline color that
            // has no keyword and differs from default(StyleColor). A color set inline to
            // Color.clear therefore counts as unset and the parent's color is used. Any keyword,
            // Initial included, also defers to the parent. In Unity, an inline value or Initial on
            // the element itself applies to that element.
            get
            {
                // color is inherited
                for (var e = this; e != null; e = e.hierarchy.parent)
                    if (e.m_Style != null && e.m_Style.color.keyword == StyleKeyword.Undefined && e.m_Style.color != default(StyleColor))
                        return e.m_Style.color.value;
                return Color.black;
            }
        }
        DisplayStyle IResolvedStyle.display => En(S.display, DisplayStyle.Flex);
        FlexDirection IResolvedStyle.flexDirection => En(S.flexDirection, FlexDirection.Column);
        float IResolvedStyle.flexGrow => Fl(S.flexGrow, 0f);
        float IResolvedStyle.flexShrink => Fl(S.flexShrink, 1f);
        Wrap IResolvedStyle.flexWrap => En(S.flexWrap, Wrap.NoWrap);
        float IResolvedStyle.fontSize => Px(S.fontSize, 12f);
        float IResolvedStyle.height => Px(S.height, m_Layout.height, ParentHeight);
        Justify IResolvedStyle.justifyContent => En(S.justifyContent, Justify.FlexStart);
        float IResolvedStyle.left => Px(S.left, m_Layout.x, ParentWidth);
        float IResolvedStyle.marginBottom => Px(S.marginBottom, 0f, ParentWidth);
        float IResolvedStyle.marginLeft => Px(S.marginLeft, 0f, ParentWidth);
        float IResolvedStyle.marginRight => Px(S.marginRight, 0f, ParentWidth);
        float IResolvedStyle.marginTop => Px(S.marginTop, 0f, ParentWidth);
        /// <summary>
        /// An unset max size (keyword Undefined, 0 px) resolves to 0 here, not to None as Unity's
        /// initial value does. Only an explicit keyword yields None, whichever keyword it is.
        /// </summary>
        StyleFloat IResolvedStyle.maxHeight => S.maxHeight.keyword == StyleKeyword.Undefined ? new StyleFloat(Px(S.maxHeight, 0f, ParentHeight)) : new StyleFloat(StyleKeyword.None);
        StyleFloat IResolvedStyle.maxWidth => S.maxWidth.keyword == StyleKeyword.Undefined ? new StyleFloat(Px(S.maxWidth, 0f, ParentWidth)) : new StyleFloat(StyleKeyword.None);
        /// <summary>
        /// An unset min size resolves to 0 here rather than Auto, which is Unity's initial value.
        /// Any explicit keyword, None included, yields Auto.
        /// </summary>
        StyleFloat IResolvedStyle.minHeight => S.minHeight.keyword == StyleKeyword.Undefined ? new StyleFloat(Px(S.minHeight, 0f, ParentHeight)) : new StyleFloat(StyleKeyword.Auto);
        StyleFloat IResolvedStyle.minWidth => S.minWidth.keyword == StyleKeyword.Undefined ? new StyleFloat(Px(S.minWidth, 0f, ParentWidth)) : new StyleFloat(StyleKeyword.Auto);
        float IResolvedStyle.opacity => Fl(S.opacity, 1f);
        float IResolvedStyle.paddingBottom => Px(S.paddingBottom, 0f, ParentWidth);
        float IResolvedStyle.paddingLeft => Px(S.paddingLeft, 0f, ParentWidth);
        float IResolvedStyle.paddingRight => Px(S.paddingRight, 0f, ParentWidth);
        float IResolvedStyle.paddingTop => Px(S.paddingTop, 0f, ParentWidth);
        Position IResolvedStyle.position => En(S.position, Position.Relative);
        float IResolvedStyle.right => Px(S.right, float.NaN, ParentWidth);
        TextOverflow IResolvedStyle.textOverflow => En(S.textOverflow, TextOverflow.Clip);
        float IResolvedStyle.top => Px(S.top, m_Layout.y, ParentHeight);
        Color IResolvedStyle.unityBackgroundImageTintColor => Col(S.unityBackgroundImageTintColor, Color.white);
        FontStyle IResolvedStyle.unityFontStyleAndWeight => En(S.unityFontStyleAndWeight, FontStyle.Normal);
        TextAnchor IResolvedStyle.unityTextAlign => En(S.unityTextAlign, TextAnchor.UpperLeft);
        Visibility IResolvedStyle.visibility
        {
            // Visible is the enum's 0 member, so an inline Visible equals default and is skipped.
            // A child set inline to Visible under a Hidden parent therefore resolves to Hidden
            // here, while Unity lets the child's own inline Visible apply.
            get
            {
                // visibility is inherited
                for (var e = this; e != null; e = e.hierarchy.parent)
                    if (e.m_Style != null && e.m_Style.visibility.keyword == StyleKeyword.Undefined && e.m_Style.visibility != default(StyleEnum<Visibility>))
                        return e.m_Style.visibility.value;
                return Visibility.Visible;
            }
        }
        WhiteSpace IResolvedStyle.whiteSpace => En(S.whiteSpace, WhiteSpace.Normal);
        float IResolvedStyle.width => Px(S.width, m_Layout.width, ParentWidth);
        Overflow IResolvedStyle.overflow => En(S.overflow, Overflow.Visible);
    }

    public struct CustomStyleProperty<T> : IEquatable<CustomStyleProperty<T>>
    {
        public CustomStyleProperty(string propertyName)
        {
            if (!string.IsNullOrEmpty(propertyName) && !propertyName.StartsWith("--"))
                throw new ArgumentException($"Custom style property \"{propertyName}\" must start with \"--\" prefix.");
            name = propertyName;
        }

        public string name { get; }

        public bool Equals(CustomStyleProperty<T> other) => name == other.name;
        public override bool Equals(object obj) => obj is CustomStyleProperty<T> other && Equals(other);
        public override int GetHashCode() => name?.GetHashCode() ?? 0;
        public static bool operator ==(CustomStyleProperty<T> a, CustomStyleProperty<T> b) => a.Equals(b);
        public static bool operator !=(CustomStyleProperty<T> a, CustomStyleProperty<T> b) => !a.Equals(b);
    }

    public interface ICustomStyle
    {
        bool TryGetValue(CustomStyleProperty<float> property, out float value);
        bool TryGetValue(CustomStyleProperty<int> property, out int value);
        bool TryGetValue(CustomStyleProperty<bool> property, out bool value);
        bool TryGetValue(CustomStyleProperty<Color> property, out Color value);
        bool TryGetValue(CustomStyleProperty<Texture2D> property, out Texture2D value);
        bool TryGetValue<T>(CustomStyleProperty<T> property, out T value) where T : Object;
        bool TryGetValue(CustomStyleProperty<string> property, out string value);
    }

    /// <summary>Custom (--name) style values of an element. No style sheets are parsed: the values are those a host put here.</summary>
    internal sealed class CustomStyle : ICustomStyle
    {
        readonly Dictionary<string, object> m_Values = new Dictionary<string, object>();

        internal void Set(string name, object value) => m_Values[name] = value;

        bool Get<T>(string name, out T value)
        {
            if (name != null && m_Values.TryGetValue(name, out var v) && v is T t)
            {
                value = t;
                return true;
            }
            value = default;
            return false;
        }

        public bool TryGetValue(CustomStyleProperty<float> property, out float value) => Get(property.name, out value);
        public bool TryGetValue(CustomStyleProperty<int> property, out int value) => Get(property.name, out value);
        public bool TryGetValue(CustomStyleProperty<bool> property, out bool value) => Get(property.name, out value);
        public bool TryGetValue(CustomStyleProperty<Color> property, out Color value) => Get(property.name, out value);
        public bool TryGetValue(CustomStyleProperty<Texture2D> property, out Texture2D value) => Get(property.name, out value);
        public bool TryGetValue<T>(CustomStyleProperty<T> property, out T value) where T : Object => Get(property.name, out value);
        public bool TryGetValue(CustomStyleProperty<string> property, out string value) => Get(property.name, out value);
    }

    public struct VisualElementStyleSheetSet : IEquatable<VisualElementStyleSheetSet>
    {
        readonly VisualElement m_Element;

        internal VisualElementStyleSheetSet(VisualElement element) => m_Element = element;

        public int count => m_Element.m_StyleSheets?.Count ?? 0;
        public StyleSheet this[int index] => m_Element.m_StyleSheets[index];

        public void Add(StyleSheet styleSheet)
        {
            if (styleSheet == null)
                throw new ArgumentNullException(nameof(styleSheet));
            m_Element.m_StyleSheets ??= new List<StyleSheet>();
            if (!m_Element.m_StyleSheets.Contains(styleSheet))
                m_Element.m_StyleSheets.Add(styleSheet);
        }

        public bool Remove(StyleSheet styleSheet) => m_Element.m_StyleSheets?.Remove(styleSheet) ?? false;
        public bool Contains(StyleSheet styleSheet) => m_Element.m_StyleSheets?.Contains(styleSheet) ?? false;
        public void Clear() => m_Element.m_StyleSheets?.Clear();

        public bool Equals(VisualElementStyleSheetSet other) => m_Element == other.m_Element;
        public override bool Equals(object obj) => obj is VisualElementStyleSheetSet other && Equals(other);
        public override int GetHashCode() => m_Element?.GetHashCode() ?? 0;
        public static bool operator ==(VisualElementStyleSheetSet a, VisualElementStyleSheetSet b) => a.Equals(b);
        public static bool operator !=(VisualElementStyleSheetSet a, VisualElementStyleSheetSet b) => !a.Equals(b);
    }
}
