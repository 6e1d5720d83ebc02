/*
 * Hosts the example Program in-process and adds a logger provider that keeps every formatted log
 * message in a concurrent queue, which the tests search for push messages.
 */
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Concurrent;

namespace PrileVan.Common.Web.Tests
{
    /// <summary>
    /// 在进程内启动示例应用，并收集它写下的日志（用于查看模板消息推送）
    /// </summary>
    public class ExampleFactory : WebApplicationFactory<Program>
    {
        /// <summary>
        /// There is one collector per factory; as a class fixture it is shared by every test in the
        /// class, so entries accumulate and each test filters by its own ids.
        /// </summary>
        public LogCollector Logs { get; } = new LogCollector();

        protected override void ConfigureWebHost(IWebHostBuilder builder)
        {
            builder.ConfigureLogging(x => x.AddProvider(Logs));
        }

        /// <summary>
        /// One object acts as the provider, every logger and the store, so CreateLogger returns
        /// itself for all categories.
        /// </summary>
        public class LogCollector : ConcurrentQueue<string>, ILoggerProvider, ILogger
        {
            public ILogger CreateLogger(string categoryName) => this;

            /// <summary>
            /// Scopes are not recorded.
            /// </summary>
            public IDisposable BeginScope<TState>(TState state) => null;

            public bool IsEnabled(LogLevel logLevel) => true;

            public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
            {
                // Only the rendered message is kept, for example "模板消息推送 openId:o… 标题:…"; the
                // level, category and exception are dropped.
                Enqueue(formatter(state, exception));
            }

            /// <summary>
            /// There is nothing to release, and the queue stays readable after the host stops.
            /// </summary>
            public void Dispose()
            {
            }
        }
    }
}
