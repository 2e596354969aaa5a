using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using BestHTTP;
using DG.Tweening;
using SQL;
using UniRx;
using UnityEngine;
using Xunit;

// The outside libraries' replacements do the real work the game hands them.
public class ReplacementTests
{
    public ReplacementTests()
    {
        PlayerLoop.Reset();
        PlayerLoop.DataPath = Directory.CreateTempSubdirectory("lasthero").FullName;
    }

    [Fact]
    public void HttpRequestAnswersThroughItsCallbackOnTheMainThread()
    {
        var listener = new HttpListener();
        var port = Session.FreePort();
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();
        Task.Run(() =>
        {
            var context = listener.GetContext();
            var body = new StreamReader(context.Request.InputStream).ReadToEnd();
            var answer = System.Text.Encoding.UTF8.GetBytes("got " + body);
            context.Response.OutputStream.Write(answer, 0, answer.Length);
            context.Response.Close();
        });

        string text = null;
        int thread = 0;
        var request = new HTTPRequest(new Uri($"http://127.0.0.1:{port}/echo"), HTTPMethods.Post, (req, res) =>
        {
            text = res.DataAsText;
            thread = Environment.CurrentManagedThreadId;
        });
        request.AddField("gold", "10");
        request.Send();

        for (var i = 0; i < 500 && text == null; i++)
        {
            PlayerLoop.RunFrame(0.02f);
            Thread.Sleep(5);
        }
        listener.Stop();

        Assert.Equal("got gold=10", text);
        Assert.Equal(Environment.CurrentManagedThreadId, thread);
    }

    [Fact]
    public void TweenCompletesAfterItsDuration()
    {
        long value = 0;
        var done = false;
        DOTween.To(() => value, v => value = v, 100, 1f).OnComplete(() => done = true);

        for (var i = 0; i < 9; i++)
        {
            PlayerLoop.RunFrame(0.1f);
        }
        Assert.False(done);
        Assert.InRange(value, 1, 99);

        PlayerLoop.RunFrame(0.1f);
        PlayerLoop.RunFrame(0.1f);
        Assert.True(done);
        Assert.Equal(100, value);
    }

    [Fact]
    public void ReactivePropertyNotifiesItsCurrentValueAndChanges()
    {
        var seen = new System.Collections.Generic.List<long>();
        var property = new LongReactiveProperty();
        property.Value = 5;
        property.Subscribe(seen.Add);
        property.Value = 5;
        property.Value = 7;

        Assert.Equal(new long[] { 5, 7 }, seen);
    }

    [Fact]
    public void PalaceDecorationRowIsWrittenAndReadBack()
    {
        PlayerLoop.Build(() => new GameObject("DB", typeof(DBManager)));
        PlayerLoop.RunFrame(0.02f);

        PalaceDecorationTable.CreateAndSave("decor-1", 3, 4, new Vector3(0.5f, 0, 0));

        var row = PalaceDecorationTable.Get(3, 4);
        Assert.Equal("decor-1", row.ResourceId);
        Assert.Equal(0.5f, row.GetOffset().x);
        Assert.Null(PalaceDecorationTable.Get(4, 3));
    }
}
